// Does the COM caller's part: mono Example.exe HOST PORT USER
using System;
using KNmPlcecBD;

class Example
{
    static void Main(string[] args)
    {
        using (var server = new KNmPlcec())
        {
            // Host and port go in as strings straight from the command line. ProgramLogin has to
            // succeed before the calls after it.
            server.Set_Appserver(args[0], args[1]);
            object data;
            string error;
            int login = server.ProgramLogin(new object[] { args[2], "password" }, out data, out error);
            Console.WriteLine("ProgramLogin: " + login + " " + error);
            // A nonzero login result ends the run. Its error text has already been printed.
            if (login != 0) return;
            server.AsignaEmpresa(new object[] { "01" });
            Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
            int errors, records;
            // AS_GetRecords takes parameters and owner by ref. The call below passes DBNull for
            // parameters, and afterwards owner holds the text it prints.
            object owner = null, parameters = DBNull.Value;
            server.AS_ApplyUpdates("Clients", "packet of " + args[2], -1, out errors, ref owner);
            Console.WriteLine("AS_ApplyUpdates: " + errors + " error(s)");
            Console.WriteLine("AS_GetRecords: " + server.AS_GetRecords("Clients", -1, out records, 0, null, ref parameters, ref owner) + " (" + owner + ")");
            int rc = server.EjecutarSQL(new object[] { "SELECT 1" }, out data, out error);
            // The cast works because EjecutarSQL gives data back as an object array. Its items are
            // joined with spaces, and the error text follows them.
            Console.WriteLine("EjecutarSQL: " + rc + " " + string.Join(" ", (object[])data) + error);
        }
    }
}
