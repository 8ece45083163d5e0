// Stand-in for the game client, not the real one: it prints its working folder and each argument, one a line,
// and shows a window titled as the client's, which closes after about five seconds.
using System;
using System.Windows.Forms;

internal static class Cliente
{
    [STAThread]
    private static void Main(string[] args)
    {
        Console.WriteLine(Environment.CurrentDirectory);
        foreach (string a in args) Console.WriteLine(a);
        Form f = new Form();
        f.Text = "Tibia - " + string.Join(" ", args);
        Timer t = new Timer();
        t.Interval = 5000;
        t.Tick += delegate { f.Close(); };
        t.Start();
        Application.Run(f);
    }
}
