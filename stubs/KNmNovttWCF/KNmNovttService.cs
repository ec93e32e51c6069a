// Stand-in for the Kactus application server's IKNmNovttWCF service: one instance a session (connection),
// answering from the stand-in's in-memory SQLite database, whose tables are the providers.
using System;
using System.Collections.Generic;
using System.Linq;
using KNmNovttBD.ServiceReference;
using Microsoft.Data.Sqlite;

namespace KNmNovttWCF
{
    public class KNmNovttService : IKNmNovttWCF
    {
        readonly SqliteConnection db;
        string user;
        object company;

        public KNmNovttService(SqliteConnection db)
        {
            this.db = db;
        }

        public static SqliteConnection CreateDatabase()
        {
            var db = new SqliteConnection("Data Source=:memory:");
            db.Open();
            new SqliteCommand("create table NOVEDADES (EMPRESA, EMPLEADO, CONCEPTO, VALOR, USUARIO); create table SALIDAS (PROGRAMA, USUARIO, FECHA)", db).ExecuteNonQuery();
            return db;
        }

        // Runs sql with values as $p0, $p1...; answers its rows, each an object[] of the values as SQLite gives them, NULL as null.
        object[] Rows(string sql, params object[] values)
        {
            lock (db) {
                using var command = new SqliteCommand(sql, db);
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("$p" + i, values[i] ?? DBNull.Value);
                using var reader = command.ExecuteReader();
                var rows = new List<object>();
                while (reader.Read()) {
                    var row = new object[reader.FieldCount];
                    for (int i = 0; i < row.Length; i++)
                        row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                    rows.Add(row);
                }
                return rows.ToArray();
            }
        }

        object[] Column(string sql, params object[] values)
        {
            return Rows(sql, values).Select(row => ((object[])row)[0]).ToArray();
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (pDataIN.Length < 2 || Convert.ToString(pDataIN[0]) == "" || Convert.ToString(pDataIN[1]) == "") {
                pDataOUT = new object[0];
                pStError = "Usuario o clave no válidos";
                return 1;
            }
            user = Convert.ToString(pDataIN[0]);
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            company = pDataIN[0];
        }

        public object GrabarNoved(object[] pDataIn, out object[] pDataOut)
        {
            pDataOut = new object[] { company, pDataIn[0], pDataIn[1], pDataIn[2], user };
            Rows("insert into NOVEDADES values ($p0, $p1, $p2, $p3, $p4)", pDataOut);
            return GenerarRMT(new[] { company });
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return Convert.ToInt32(Column("select count(*) from NOVEDADES where EMPRESA = $p0", pDataIN[0])[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            try {
                pDataOUT = Rows((string)pDataIN[0]);
                pStError = "";
                return 0;
            }
            catch (SqliteException e) {
                pDataOUT = new object[0];
                pStError = e.Message;
                return 1;
            }
        }

        public object AS_GetProviderNames()
        {
            return string.Join(",", Column("select name from sqlite_master where type = 'table'"));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Column("select name from pragma_table_info($p0)", ProviderName);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object[] rows = Rows(string.IsNullOrEmpty(CommandText) ? "select * from " + ProviderName : CommandText);
            if (Count >= 0)
                rows = rows.Take(Count).ToArray();
            RecsOut = rows.Length;
            return rows;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Rows("select * from " + ProviderName + " where rowid = $p0", Row).FirstOrDefault();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Column("select count(*) from " + ProviderName)[0];
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            var errors = new List<object>();
            foreach (object[] row in (object[])Delta) {
                try {
                    Rows("insert into " + ProviderName + " values (" + string.Join(", ", row.Select((value, i) => "$p" + i)) + ")", row);
                }
                catch (SqliteException e) {
                    errors.Add(e.Message);
                }
            }
            ErrorCount = errors.Count;
            return errors.Count == 0 ? null : errors.ToArray();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Rows(CommandText);
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Rows("insert into SALIDAS values ($p0, $p1, $p2)", pStCodProg, user, DateTime.Now);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(program => (object)(program + ".exe" + (string.IsNullOrEmpty(pStParams) ? "" : " " + pStParams))).ToArray();
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }
    }
}
