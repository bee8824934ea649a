// The desktop client's part, without COM: dotnet run --project example -- HOST PORT USER PASSWORD
using System;
using System.Linq;
using System.Runtime.InteropServices;
using KNmRcnmcBD;

class Ejemplo
{
    /// <summary>
    /// Formats a value for the console, recursing into object arrays: {"a", {1, null}} prints as
    /// {a, {1, null}}, and a null at any level prints as null.
    /// </summary>
    static string Texto(object valor)
    {
        return valor is object[] arreglo ? "{" + string.Join(", ", arreglo.Select(Texto)) + "}" : valor?.ToString() ?? "null";
    }

    static void Main(string[] args)
    {
        var bridge = new KNmRcnmc();
        try
        {
            // Called before any other member, as the tests do, so the bridge knows host and port
            // before ProgramLogin.
            bridge.Set_Appserver(args[0], args[1]);
            var val = bridge.ProgramLogin(new object[] { args[2], args[3] }, out var data, out var error);
            Console.WriteLine("ProgramLogin: " + val + " " + Texto(data) + " " + error);
            // A nonzero result means the login was refused (an empty user gives 1); every later
            // call would then fail with the server's no-session fault, so the run stops here.
            if (val != 0)
                return;
            Console.WriteLine("BuscarFechaServidor: " + bridge.BuscarFechaServidor());
            bridge.AsignaEmpresa(new object[] { args[2] });
            Console.WriteLine("AsignaEmpresa");
            Console.WriteLine("Generic: " + bridge.Generic(new object[] { args[2], args[3] }, out data) + " " + Texto(data));
            Console.WriteLine("EjecutarSQL: " + bridge.EjecutarSQL(new object[] { "select * from usuarios where usuario = ?", args[2] }, out data, out error) + " " + Texto(data) + " " + error);
            Console.WriteLine("GenerarRMT: " + bridge.GenerarRMT(new object[] { args[2] }));
            bridge.BuscarPathProgramaArreglo(new object[] { "programa", args[2] }, "", "U", args[2], out data);
            Console.WriteLine("BuscarPathProgramaArreglo: " + Texto(data));
            bridge.ActualizarSalidas("programa");
            Console.WriteLine("ActualizarSalidas");
            object parametros = new object[] { args[2] }, owner = args[2];
            Console.WriteLine("AS_GetRecords: " + Texto(bridge.AS_GetRecords("Usuarios", -1, out var recs, 0, null, ref parametros, ref owner)) + " " + recs);
            Console.WriteLine("AS_GetParams: " + Texto(bridge.AS_GetParams("Usuarios", ref owner)));
            Console.WriteLine("AS_RowRequest: " + Texto(bridge.AS_RowRequest("Usuarios", args[2], 1, ref owner)));
            Console.WriteLine("AS_DataRequest: " + Texto(bridge.AS_DataRequest("Empresas", new object[] { args[2] })));
            Console.WriteLine("AS_ApplyUpdates: " + Texto(bridge.AS_ApplyUpdates("Usuarios", new object[] { args[2] }, 0, out var errores, ref owner)) + " " + errores);
            // Reset because AS_GetRecords takes parametros by reference and may hand back
            // something else; the tests show a value sent in coming back as an empty string.
            parametros = new object[] { args[2] };
            bridge.AS_Execute("Usuarios", "actualizar", ref parametros, ref owner);
            Console.WriteLine("AS_Execute: " + Texto(parametros) + " " + Texto(owner));
            Console.WriteLine("AS_GetProviderNames: " + Texto(bridge.AS_GetProviderNames()));
        }
        catch (COMException e)
        {
            // Server faults, such as the no-session error, and channel failures such as timeouts
            // reach the caller as COMException.
            Console.WriteLine("COMException: " + e.Message);
        }
        finally
        {
            // In finally so the channel is closed even after a refused login or a fault; later
            // calls on the bridge fail.
            bridge.Dispose();
        }
    }
}
