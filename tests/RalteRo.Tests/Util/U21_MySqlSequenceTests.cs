/*
 * Integration tests for MySqlSequence against the database named by the RalteTest connection
 * string. Each sequence name is one row of t_sequence, and its seq_reserved column stores the end
 * of the reserved blocks. An instance serves values from its current block and reserves another
 * block when it runs out. Fresh creates the table if it is missing and deletes the rows a test
 * uses, so each run starts from scratch. Reserved reads the stored value back.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MySql.Data.MySqlClient;
using RalteRo.Util.MySql;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U21_MySqlSequenceTests
    {
        static readonly string Cs = ConfigurationManager.ConnectionStrings["RalteTest"].ConnectionString;

        /// <summary>
        /// Each call builds a new, unopened connection; interval is the block size.
        /// </summary>
        static MySqlSequence Sequence(string name, int interval) =>
            new MySqlSequence(ct => Task.FromResult(new MySqlConnection(Cs)), interval, name);

        // Applies the schema Util ships (if the table is missing: MySql.Data 6.9 fails reading the
        // "already exists" warning) and removes the rows of the given sequences.
        static void Fresh(params string[] names)
        {
            using (var conn = new MySqlConnection(Cs))
            {
                conn.Open();
                // Runs the shipped script only when information_schema shows no t_sequence table
                // in the current database.
                if (Convert.ToInt64(new MySqlCommand("SELECT COUNT(*) FROM information_schema.tables WHERE table_schema = DATABASE() AND table_name = 't_sequence'", conn).ExecuteScalar()) == 0)
                    new MySqlCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MySql", "t_sequence.sql")), conn).ExecuteNonQuery();
                foreach (var name in names)
                {
                    // Parameterized delete of the sequence's row; a name without a row deletes
                    // nothing.
                    var delete = new MySqlCommand("DELETE FROM t_sequence WHERE seq_id = @id", conn);
                    delete.Parameters.AddWithValue("@id", name);
                    delete.ExecuteNonQuery();
                }
            }
        }

        static long Reserved(string name)
        {
            using (var conn = new MySqlConnection(Cs))
            {
                conn.Open();
                var select = new MySqlCommand("SELECT seq_reserved FROM t_sequence WHERE seq_id = @id", conn);
                select.Parameters.AddWithValue("@id", name);
                return Convert.ToInt64(select.ExecuteScalar());
            }
        }

        [Fact]
        public async Task U21_MySqlSequence_CountsAcrossReservedBlocks()
        {
            Fresh("u21_blocks");
            using (var s = Sequence("u21_blocks", 3))
            {
                // With a block size of 3, the first call reserves 1..3 and stores 3. Serving 4..7
                // takes the blocks ending at 6 and 9, so 9 is stored.
                Assert.Equal(1, await s.Next());
                Assert.Equal(3, Reserved("u21_blocks"));
                for (var i = 2; i <= 7; i++)
                    Assert.Equal(i, await s.Next());
                Assert.Equal(9, Reserved("u21_blocks"));
            }
            using (var again = Sequence("u21_blocks", 3))
                Assert.Equal(10, await again.Next());
            Assert.Equal(13, Reserved("u21_blocks"));
        }

        [Fact]
        public async Task U21_MySqlSequence_SequencesSharingATableNeverRepeat()
        {
            Fresh("u21_a", "u21_b");
            using (var a = Sequence("u21_a", 2))
            using (var b = Sequence("u21_b", 2))
            using (var a2 = Sequence("u21_a", 2))
            {
                // a and a2 share the row u21_a but hold separate blocks, so their interleaved
                // values must never repeat. b has its own row and counts from 1 independently.
                Assert.Equal(1, await a.Next());
                Assert.Equal(1, await b.Next());
                var values = new[] { 1L };
                for (var i = 0; i < 4; i++)
                    values = values.Concat(new[] { await a2.Next(), await a.Next() }).ToArray();
                // Every value drawn from a and a2, including a's first value of 1, must be
                // distinct.
                Assert.Equal(values.Length, values.Distinct().Count());
            }
        }

        [Fact]
        public async Task U21_MySqlSequence_FailedAttemptsDisposeTheirConnections()
        {
            var opened = new List<MySqlConnection>();
            // The named table does not exist, so every attempt fails. The factory records each
            // connection it hands out.
            using (var s = new MySqlSequence(ct => { var c = new MySqlConnection(Cs); opened.Add(c); return Task.FromResult(c); }, 3, "u21_missing", "t_sequence_missing"))
                await Assert.ThrowsAsync<InvalidOperationException>(() => s.Next());
            // Four connections were handed out, and all of them were closed after the failures.
            Assert.Equal(4, opened.Count);
            Assert.All(opened, c => Assert.Equal(ConnectionState.Closed, c.State));
        }
    }
}
