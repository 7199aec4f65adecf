using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using MelraBex;
using MySql.Data.MySqlClient;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelraBex.Tests
{
    /// <summary>
    /// The database that the program uses, the portal procedures that records name, and the
    /// stand-in of stubs/ on the port that the tests' App.config names.
    /// </summary>
    static class Portal
    {
        /// <summary>
        /// Queue sets each record's siteurl to this plus its caf ID, so its posts arrive at
        /// /site/&lt;cafid&gt;, the path that Posted matches.
        /// </summary>
        public const string Site = "http://127.0.0.1:8090/site/";

        static Portal()
        {
            // The static constructor runs once per AppDomain, so the prefix is registered only
            // once.
            StandIn.Server.Start("http://127.0.0.1:8090/");
            foreach (string procedure in new[]
            {
                "test_json(IN cafno VARCHAR(100)) SELECT JSON_OBJECT('cafno', cafno, 'unit', 'W\u00f6rks')",
                "test_null(IN cafno VARCHAR(100)) SELECT NULL",
                "test_text(IN cafno VARCHAR(100)) SELECT CONCAT('not json ', cafno)",
                "test_boiler(IN ptransid VARCHAR(100), IN pcafid VARCHAR(100), IN precordid VARCHAR(100), OUT jsondata_list LONGTEXT) BEGIN SET jsondata_list = JSON_OBJECT('transid', ptransid, 'cafid', pcafid, 'recid', precordid); SELECT jsondata_list; END",
                "test_callletter(IN precid VARCHAR(100), OUT jsondata_list LONGTEXT) BEGIN SET jsondata_list = JSON_OBJECT('recid', precid); SELECT jsondata_list; END",
                "test_transrec(IN ptransid VARCHAR(100), IN precid VARCHAR(100), OUT jsondata_list LONGTEXT) BEGIN SET jsondata_list = JSON_OBJECT('transid', ptransid, 'recid', precid); SELECT jsondata_list; END",
                "test_generic(IN ptransid VARCHAR(100), IN cafno VARCHAR(100)) SELECT JSON_OBJECT('transid', ptransid, 'cafno', cafno)",
                "test_application(IN cafno VARCHAR(100)) SELECT CONCAT('<Request><userName>portal</userName><CAFNum>', cafno, '</CAFNum><ContractualLoad/></Request>')",
                "test_payment(IN cafno VARCHAR(100)) SELECT CONCAT('<Request><UserName>portal</UserName><ApplicationNum>APP9</ApplicationNum><Amount>250</Amount><TransactionId>PAY-', cafno, '</TransactionId><NonTurnKey>N</NonTurnKey><TurnKey>Y</TurnKey></Request>')",
            })
            {
                // OR REPLACE lets a new run redefine procedures left by an earlier one instead of
                // failing on them.
                Rows("CREATE OR REPLACE PROCEDURE " + procedure);
            }
        }

        /// <summary>Runs SQL with @p0, @p1 … as parameters and returns the rows.</summary>
        public static List<object[]> Rows(string sql, params object[] values)
        {
            using (var conn = new MySqlConnection(ConfigurationManager.AppSettings["connectionString"]))
            using (var cmd = new MySqlCommand(sql, conn))
            {
                conn.Open();
                // Values bind by position: Queue's nine values become @p0 to @p8 in its INSERT.
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                var rows = new List<object[]>();
                using (var reader = cmd.ExecuteReader())
                    while (reader.Read())
                    {
                        // GetValues fills the row in column order; a database NULL arrives as
                        // DBNull.Value, not null. For statements that return no rows, the list
                        // stays empty.
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                return rows;
            }
        }

        /// <summary>Queues a record with a new caf ID, and returns that ID.</summary>
        public static string Queue(string method, string spname, string attached = null, string ws = null, string filePath = null)
        {
            // Twelve hex characters of a new Guid keep IDs apart across runs, so tests find their
            // own rows without clearing the tables.
            string cafid = "CAF-" + Guid.NewGuid().ToString("N").Substring(0, 12);
            // transid and recid are "TR-" and "REC-" plus the caf ID; the tests build their
            // expected values from this.
            Rows("INSERT INTO sendpkt_ws (cafid, spname, siteurl, transid, wsfilename, attachedfilename, servicemethod, recid, filePath) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)",
                cafid, spname, Site + cafid, "TR-" + cafid, ws, attached, method, "REC-" + cafid, filePath);
            return cafid;
        }

        /// <summary>The record as the program's own getData hands it out.</summary>
        public static PushDataClass Take(string cafid)
        {
            // Single throws unless getData returns this caf ID exactly once, and since getData
            // hands a record out once, Take works only once per caf ID.
            return Program.getData().Single(r => r.cafid == cafid);
        }

        /// <summary>The bodies that the stand-in got as the site of this record.</summary>
        public static string[] Posted(string cafid)
        {
            // Only exact path matches count, so SOAP calls and other records' posts are left out.
            return StandIn.Server.Received.Where(r => r.Item1 == "/site/" + cafid).Select(r => r.Item2).ToArray();
        }
    }
}
