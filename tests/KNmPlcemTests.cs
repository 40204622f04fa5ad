/*
 * Runs KNmPlcem against AppServer hosts on loopback ports and checks each operation's results,
 * including how faults, timeouts, null inputs and dropped sessions reach the caller. Two static
 * hosts serve all tests: one at Address for ordinary clients, and one at TimeoutAddress for
 * clients whose operation timeout is cut to 0.1 s; DroppedSession starts and restarts a host of
 * its own. Helpers build a client with Unlogged, log it in as ana with Client, run statements
 * through EjecutarSQL with Sql, and create tables with unique names because the server's database
 * is shared by all sessions. The fields dataOut, error, count and owner receive out and ref
 * results for the assertions that follow.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmPlcemBD;
using Xunit;

// Each test releases its clients, as a COM caller does: the stand-in's host takes only so many open sessions.
public class KNmPlcemTests : IDisposable
{
    /// <summary>
    /// Text the tests expect at the end of a COMException's message when a call times out or its
    /// session was dropped on the server.
    /// </summary>
    const string Inactivity = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
    /// <summary>
    /// Static initializers run in declaration order, so Address is chosen before Host starts on it;
    /// the same holds for TimeoutAddress and TimeoutHost below.
    /// </summary>
    static readonly string Address = FreeAddress();
    static readonly ServiceHost Host = AppServer.AppServer.Start(Address, "gateway");
    /// <summary>
    /// xUnit builds a new instance for each test, so these fields and the clients list start fresh
    /// every time.
    /// </summary>
    object owner, dataOut;
    string error;
    int count;
    List<KNmPlcem> clients = new List<KNmPlcem>();
    static readonly List<IContextChannel> TimedOut = new List<IContextChannel>();
    static readonly string TimeoutAddress = FreeAddress();
    static readonly ServiceHost TimeoutHost = AppServer.AppServer.Start(TimeoutAddress, "gateway");

    static string FreeAddress()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return "127.0.0.1:" + port;
    }

    public void Dispose()
    {
        clients.ForEach(c => c.Dispose());
    }

    /// <summary>
    /// Only clients on the shared Address go into clients; those made for another address are not
    /// disposed by Dispose.
    /// </summary>
    KNmPlcem Unlogged(string address = null)
    {
        KNmPlcem client = new KNmPlcem();
        client.Set_Appserver(address ?? Address, "gateway");
        if (address == null) clients.Add(client);
        return client;
    }

    KNmPlcem Client(string address = null)
    {
        KNmPlcem client = Unlogged(address);
        // The server accepts any non-empty user, and dataOut is left holding { "ana" }, which the
        // ProgramLogin test reads.
        Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
        return client;
    }

    object[] Sql(KNmPlcem client, params object[] sqlAndValues)
    {
        Assert.Equal(0, client.EjecutarSQL(sqlAndValues, out dataOut, out error));
        return (object[])dataOut;
    }

    string Table(KNmPlcem client)
    {
        // The "N" format gives 32 hex digits without hyphens, and the leading t makes the name
        // start with a letter, so it needs no quoting.
        string name = "t" + Guid.NewGuid().ToString("N");
        Sql(client, "CREATE TABLE " + name + " (id INTEGER, nombre TEXT)");
        // The second row has a null name, which AS_RowRequest and the null-input test expect back
        // as null.
        Sql(client, "INSERT INTO " + name + " VALUES (@p1, @p2), (@p3, @p4)", 1, "uno", 2, null);
        return name;
    }

    // A table whose inserts keep the server busy for a while.
    string SlowTable(KNmPlcem client)
    {
        string name = Table(client);
        // The recursive query fills n<name> with the 400 values 1 through 400.
        Sql(client, "CREATE TABLE n" + name + " AS WITH RECURSIVE c(x) AS (SELECT 1 UNION ALL SELECT x + 1 FROM c WHERE x < 400) SELECT x FROM c");
        // Each insert into the table fires a cross join of three copies of that 400-row table, 400
        // × 400 × 400 = 64,000,000 combinations, which is what keeps the server busy.
        Sql(client, "CREATE TRIGGER s" + name + " AFTER INSERT ON " + name + " BEGIN SELECT count(*) FROM n" + name + " a, n" + name + " b, n" + name + " c; END");
        return name;
    }

    // A client that gives up on a reply long before the server is done. Mono's host keeps the session of a client that
    // left with a reply unread, and later takes a new client on the same port for it: these clients have a host of their
    // own, and the channel that KNmPlcem leaves open after the timeout is kept from the collector.
    KNmPlcem Impatient()
    {
        KNmPlcem client = Client(TimeoutAddress);
        // Reads KNmPlcem's private field com by reflection; if that field is renamed, GetField
        // returns null and this line throws.
        IContextChannel channel = (IContextChannel)typeof(KNmPlcem).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client);
        // A tenth of a second, far shorter than the trigger's work.
        channel.OperationTimeout = TimeSpan.FromSeconds(0.1);
        TimedOut.Add(channel);
        return client;
    }

    [Fact]
    public void ProgramLogin()
    {
        Client();
        Assert.Equal(new object[] { "ana" }, dataOut);
    }

    [Fact]
    public void ProgramLoginRefusedReturnsOneWithTheServersText()
    {
        KNmPlcem client = Unlogged();
        Assert.Equal(1, client.ProgramLogin(new object[] { "", "secreto" }, out dataOut, out error));
        Assert.Equal("Falta el usuario", error);
    }

    [Fact]
    public void FaultReachesTheCallerAsComExceptionWithTheServersMessage()
    {
        KNmPlcem client = Unlogged();
        // The call is made without logging in; the server's fault names the refused operation, and
        // the test expects that text as the COMException's message.
        COMException ex = Assert.Throws<COMException>(() => client.GenerarRMT(new object[0]));
        Assert.Equal("Debe iniciar sesión antes de llamar a GenerarRMT", ex.Message);
    }

    [Fact]
    public void Generic()
    {
        // The result is the count of inputs, 2; dataOut holds the user, the company (null, since
        // none was assigned), then the inputs.
        Assert.Equal(2, Client().Generic(new object[] { "a", 3 }, out dataOut));
        Assert.Equal(new object[] { "ana", null, "a", 3 }, dataOut);
    }

    [Fact]
    public void AsignaEmpresa()
    {
        KNmPlcem client = Client();
        client.AsignaEmpresa(new object[] { "acme" });
        client.Generic(new object[0], out dataOut);
        Assert.Equal(new object[] { "ana", "acme" }, dataOut);
    }

    [Fact]
    public void BuscarFechaServidor()
    {
        // A one-minute window on either side, as client and server read the same machine clock.
        Assert.InRange(Client().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void GenerarRMT()
    {
        Assert.Equal(2, Client().GenerarRMT(new object[] { 1, 2 }));
    }

    [Fact]
    public void BuscarPathProgramaArreglo()
    {
        Client().BuscarPathProgramaArreglo(new object[] { "NOM01", "NOM02" }, "x=1", "A", "ana", out dataOut);
        Assert.Equal(new object[] { "/A/ana/NOM01?x=1", "/A/ana/NOM02?x=1" }, dataOut);
    }

    [Fact]
    public void ActualizarSalidas()
    {
        KNmPlcem client = Client();
        string code = Guid.NewGuid().ToString();
        client.ActualizarSalidas(code);
        // The row written by ActualizarSalidas carries the session's user; [0] takes the first row
        // of the result.
        Assert.Equal(new object[] { "ana" }, (object[])Sql(client, "SELECT usuario FROM salidas WHERE codigo = @p1", code)[0]);
    }

    [Fact]
    public void EjecutarSQL()
    {
        KNmPlcem client = Client();
        object[] rows = Sql(client, "SELECT nombre FROM " + Table(client) + " WHERE id = @p1", 1);
        Assert.Equal(new object[] { new object[] { "uno" } }, rows);

        string slow = SlowTable(client);
        KNmPlcem impatient = Impatient();
        // The impatient client's call fails with the timeout text, yet the server still finishes
        // the insert, so the other client then counts one row with id 3; SQLite counts come back
        // as long, hence 1L.
        Assert.EndsWith(Inactivity, Assert.Throws<COMException>(() => impatient.EjecutarSQL(new object[] { "INSERT INTO " + slow + " VALUES (3, 'tres')" }, out dataOut, out error)).Message);
        Assert.Equal(new object[] { 1L }, (object[])Sql(client, "SELECT count(*) FROM " + slow + " WHERE id = 3")[0]);
    }

    [Fact]
    public void AS_GetProviderNames()
    {
        KNmPlcem client = Client();
        string table = Table(client);
        // Provider names come back as one comma-separated string of table names.
        Assert.Contains(table, ((string)client.AS_GetProviderNames()).Split(','));
    }

    [Fact]
    public void AS_GetParams()
    {
        KNmPlcem client = Client();
        Assert.Equal(new object[] { "id", "nombre" }, client.AS_GetParams(Table(client), ref owner));
    }

    [Fact]
    public void AS_RowRequest()
    {
        KNmPlcem client = Client();
        // The row is looked up by its first column, id, so 2 gives that row with its null name.
        Assert.Equal(new object[] { 2L, null }, client.AS_RowRequest(Table(client), 2, 0, ref owner));
    }

    [Fact]
    public void AS_GetRecords()
    {
        KNmPlcem client = Client();
        string table = Table(client);
        object param = new object[] { 0 };
        // Both rows have id > 0, but Count 1 keeps only the first; afterwards the ref parameter is
        // expected to come back as an empty string.
        object records = client.AS_GetRecords(table, 1, out count, 0, "SELECT nombre FROM " + table + " WHERE id > @p1", ref param, ref owner);
        Assert.Equal(new object[] { new object[] { "uno" } }, records);
        Assert.Equal(1, count);
        Assert.Equal("", param);
    }

    [Fact]
    public void AS_DataRequest()
    {
        Assert.Equal(new object[] { "a", 1 }, Client().AS_DataRequest("x", new object[] { "a", 1 }));
    }

    [Fact]
    public void NullAndDBNullInputsBecomeWhatTheContractTakes()
    {
        KNmPlcem client = Client();
        string table = Table(client);
        object param = DBNull.Value;
        // A null command text and DBNull parameters with Count -1 give every row of the table.
        object records = client.AS_GetRecords(table, -1, out count, 0, null, ref param, ref owner);
        Assert.Equal(new object[] { new object[] { 1L, "uno" }, new object[] { 2L, null } }, records);
        // DBNull as input becomes one empty string, so Generic counts 1 input and echoes it after
        // the user and the null company.
        Assert.Equal(1, client.Generic(DBNull.Value, out dataOut));
        Assert.Equal(new object[] { "ana", null, "" }, dataOut);
        Assert.Equal(new object[] { "" }, client.AS_DataRequest(table, DBNull.Value));
    }

    [Fact]
    public void AS_Execute()
    {
        KNmPlcem client = Client();
        string table = Table(client);
        object param = new object[] { "dos", 2 };
        client.AS_Execute(table, "UPDATE " + table + " SET nombre = @p1 WHERE id = @p2", ref param, ref owner);
        Assert.Equal(new object[] { "dos" }, (object[])Sql(client, "SELECT nombre FROM " + table + " WHERE id = 2")[0]);
    }

    [Fact]
    public void AS_ApplyUpdates()
    {
        KNmPlcem client = Client();
        string table = Table(client);
        // A batch with no errors yields DBNull and a count of 0.
        Assert.Equal(DBNull.Value, client.AS_ApplyUpdates(table, new object[] { new object[] { 3, "tres" } }, -1, out count, ref owner));
        Assert.Equal(0, count);
        // { 4 } gives one value for a two-column table, so its insert fails while { 5, "cinco" }
        // succeeds: one error, and ids 3 and 5 make the count of 2 checked below.
        object refused = client.AS_ApplyUpdates(table, new object[] { new object[] { 4 }, new object[] { 5, "cinco" } }, -1, out count, ref owner);
        Assert.Equal(1, count);
        Assert.Single((object[])refused);
        Assert.Equal(new object[] { 2L }, (object[])Sql(client, "SELECT count(*) FROM " + table + " WHERE id > 2")[0]);

        string slow = SlowTable(client);
        KNmPlcem impatient = Impatient();
        // As in EjecutarSQL, the timed-out call throws, but the server still applies the insert.
        Assert.EndsWith(Inactivity, Assert.Throws<COMException>(() => impatient.AS_ApplyUpdates(slow, new object[] { new object[] { 3, "tres" } }, -1, out count, ref owner)).Message);
        Assert.Equal(new object[] { 1L }, (object[])Sql(client, "SELECT count(*) FROM " + slow + " WHERE id = 3")[0]);
    }

    [Fact]
    public void DisposeClosesTheChannel()
    {
        KNmPlcem client = Client();
        client.Dispose();
        // Once disposed, any call is expected to fail with a COMException.
        Assert.Throws<COMException>(() => client.BuscarFechaServidor());
    }

    [Fact]
    public void DroppedSession()
    {
        // A host of its own, so that restarting it leaves the shared hosts and the other tests
        // alone.
        string address = FreeAddress();
        ServiceHost host = AppServer.AppServer.Start(address, "gateway");
        // All four clients log in before the restart; each then meets the lost session through a
        // different operation.
        KNmPlcem records = Client(address), sql = Client(address), generic = Client(address), login = Client(address);
        // Closed rather than aborted: Mono's listener, aborted, may start accepting again on a stopped socket and end the process.
        host.Close();
        host = AppServer.AppServer.Start(address, "gateway");
        try
        {
            object param = DBNull.Value;
            // After the restart AS_GetRecords still succeeds; an empty command text reads the
            // whole salidas table and Count 0 keeps no rows.
            Assert.Equal(new object[0], records.AS_GetRecords("salidas", 0, out count, 0, "", ref param, ref owner));
            // Mono reports the dropped session as a timeout, which EjecutarSQL reports after logging in again instead of resending.
            Assert.EndsWith(Inactivity, Assert.Throws<COMException>(() => Sql(sql, "SELECT @p1", "ana")).Message);
            // The retry of the same statement succeeds once the first call has failed.
            Assert.Equal(new object[] { new object[] { "ana" } }, Sql(sql, "SELECT @p1", "ana"));
            COMException ex = Assert.Throws<COMException>(() => generic.Generic(new object[0], out dataOut));
            Assert.EndsWith(Inactivity, ex.Message);
            Assert.Equal(0, login.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            // Logging in again succeeds, yet error is expected to carry a message.
            Assert.NotEmpty(error);
        }
        finally
        {
            // Closes the restarted host even when an assertion fails.
            host.Close();
        }
    }
}
