/*
 * Stands in for the published licence list, which can't be reached here. It serves, on the
 * loopback prefix given as its argument (http://127.0.0.1:PORT/), a list whose global switch
 * (row 0, second cell) is off, so the add-in refuses every machine.
 */
using System;
using System.Net;
using System.Text;

static class Program
{
    static void Main(string[] args)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add(args[0]);
        listener.Start();
        Console.WriteLine("Licence list stand-in on " + args[0]);
        byte[] list = Encoding.UTF8.GetBytes("GLOBAL,off\nHWID,Note,Tier,Blocked\n");
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            Console.WriteLine("Answered " + context.Request.Url + ": global switch off");
            context.Response.OutputStream.Write(list, 0, list.Length);
            context.Response.Close();
        }
    }
}
