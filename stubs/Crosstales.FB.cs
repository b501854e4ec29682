// Stand-in written for this project: replaces the Crosstales File Browser asset (Crosstales.FB) with a text-mode
// dialog: it prints its title, folder and extension and reads the chosen path as one line of standard input;
// an empty line or the end of input is a cancel ("").
namespace Crosstales.FB
{
    public static class FileBrowser
    {
        public static string OpenSingleFile(string title, string directory, string extension)
        {
            System.Console.WriteLine("FileBrowser: " + title + " | pasta: " + directory + " | extensão: " + extension + " | caminho (linha vazia cancela):");
            return System.Console.ReadLine() ?? "";
        }
    }
}
