using System;
using DuplicateDownloadGallery;
namespace Example
{
    // Plays the gallery program that opens the Scan dialog and reads its result.
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Scan scan = new Scan();
            scan.ShowDialog();
            foreach (File_storage file in scan.File_info())
            {
                Console.WriteLine(file.filename + " " + file.md5 + " " + file.matches);
            }
        }
    }
}
