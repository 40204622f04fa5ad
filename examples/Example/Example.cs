// Uses KNmPlcem as a COM client does. Arguments: host:port, service name, user, password.
using System;
using System.Linq;
using KNmPlcemBD;

static class Example
{
    /// <summary>
    /// Renders nested object[] results recursively and null as the word null, so { 1, { "a", null }
    /// } gives "[1, [a, null]]".
    /// </summary>
    static string Show(object value)
    {
        object[] items = value as object[];
        return items == null ? (value ?? "null").ToString() : "[" + string.Join(", ", items.Select(Show)) + "]";
    }

    static int Main(string[] args)
    {
        KNmPlcem server = new KNmPlcem();
        object dataOut, owner = null, param;
        string error;
        int count;

        server.Set_Appserver(args[0], args[1]);
        // A nonzero result means the login was refused, with the server's text in error; the
        // client is still disposed before exiting with 1.
        if (server.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error) != 0)
        {
            Console.WriteLine("Login refused: " + error);
            server.Dispose();
            return 1;
        }
        Console.WriteLine("ProgramLogin: " + Show(dataOut));
        server.AsignaEmpresa(new object[] { "01" });

        server.EjecutarSQL(new object[] { "CREATE TABLE ejemplo (id INTEGER, nombre TEXT)" }, out dataOut, out error);
        // Values after the statement fill @p1, @p2, ... in order, inserting (1, uno) and (2, dos);
        // neither this result nor the CREATE's is checked.
        server.EjecutarSQL(new object[] { "INSERT INTO ejemplo VALUES (@p1, @p2), (@p3, @p4)", 1, "uno", 2, "dos" }, out dataOut, out error);
        int result = server.EjecutarSQL(new object[] { "SELECT id, nombre FROM ejemplo" }, out dataOut, out error);
        Console.WriteLine("EjecutarSQL: " + result + " " + Show(dataOut) + " " + error);

        Console.WriteLine("AS_GetProviderNames: " + Show(server.AS_GetProviderNames()));
        param = DBNull.Value;
        // Count -1 with a null command text and DBNull parameters asks for the whole table, as the
        // tests' null-input case shows.
        object records = server.AS_GetRecords("ejemplo", -1, out count, 0, null, ref param, ref owner);
        Console.WriteLine("AS_GetRecords: " + count + " " + Show(records));
        result = server.Generic(new object[] { "hola" }, out dataOut);
        Console.WriteLine("Generic: " + result + " " + Show(dataOut));
        Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
        // After Dispose the client's calls fail, so it comes last.
        server.Dispose();
        return 0;
    }
}
