// Does the Delphi client's part with the COM object KNmNovttBD.KNmNovtt: connects, logs in, chooses the company,
// saves one novelty, reads the novelties back and asks for the server's date.
// Arguments: HOST PORT USER PASSWORD COMPANY EMPLOYEE CONCEPT VALUE
using System;
using KNmNovttBD;

using var bridge = new KNmNovtt();
bridge.Set_Appserver(args[0], args[1]);

int login = bridge.ProgramLogin(new object[] { args[2], args[3] }, out _, out string error);
Console.WriteLine("ProgramLogin: " + login + " " + error);
// ProgramLogin also returns 0 when the server cannot be reached, with the failure text in error,
// so both have to be checked.
if (login != 0 || error != "")
    return 1;

bridge.AsignaEmpresa(new object[] { args[4] });
object count = bridge.GrabarNoved(new object[] { args[5], args[6], args[7] }, out object saved);
Console.WriteLine("GrabarNoved: " + count + " [" + string.Join(", ", (object[])saved) + "]");

// DBNull parameters reach the server as a one-element array holding an empty string.
object parameters = DBNull.Value, owner = null;
var rows = (object[])bridge.AS_GetRecords("NOVEDADES", -1, out int recsOut, 0, "", ref parameters, ref owner);
Console.WriteLine("AS_GetRecords NOVEDADES: " + recsOut);
foreach (object[] row in rows)
    Console.WriteLine("  " + string.Join(", ", row));

Console.WriteLine("BuscarFechaServidor: " + bridge.BuscarFechaServidor());
return 0;
