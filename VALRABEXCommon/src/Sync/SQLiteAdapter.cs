using System;
using System.Data.SQLite;
using System.IO;

namespace VALRABEX.Common.Sync
{
    /// <summary>
    /// Local store of the synchronization: pairs of ids of the same record on two sides (with each
    /// side's modification time when it was last synced) and the last update time of each sync
    /// name. The file lies in the add-in's settings folder; the connection stays open until Finish.
    /// </summary>
    public class SQLiteAdapter
    {
        SQLiteConnection conn;

        public SQLiteAdapter()
        {
            string fld = ResMgr.SettingsFolder;
            Directory.CreateDirectory(fld);
            conn = new SQLiteConnection("Data Source=" + Path.Combine(fld, "Synch.db") + ";Version=3");
            conn.Open();
            Exec("create table if not exists pairs (id1 text, modif1 integer, id2 text, modif2 integer)");
            Exec("create table if not exists last_updates (name text primary key, last_update integer)");
        }

        SQLiteCommand Cmd(string sql, params object[] args)
        {
            SQLiteCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            for (int i = 0; i < args.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, args[i]);
            return cmd;
        }

        int Exec(string sql, params object[] args)
        {
            using (SQLiteCommand cmd = Cmd(sql, args))
                return cmd.ExecuteNonQuery();
        }

        public DateTime GetLastUpdate(string name)
        {
            return GetLastUpdate(name, DateTime.MinValue);
        }

        /// <summary>The time stored for the sync name, or def when none is stored.</summary>
        public DateTime GetLastUpdate(string name, DateTime def)
        {
            using (SQLiteCommand cmd = Cmd("select last_update from last_updates where name=@p0", name))
            {
                object v = cmd.ExecuteScalar();
                return v == null || v is DBNull ? def : new DateTime(Convert.ToInt64(v));
            }
        }

        public void SetLastUpdate(DateTime time, string name)
        {
            Exec("insert or replace into last_updates (name, last_update) values (@p0, @p1)", name, time.Ticks);
        }

        /// <summary>
        /// The id paired with id (on either side), or null. myModif gets the modification time id's
        /// record had when the pair was registered, otherModif that of the paired record.
        /// </summary>
        public string FindPair(string id, ref DateTime myModif, ref DateTime otherModif)
        {
            using (SQLiteCommand cmd = Cmd("select id2, modif1, modif2 from pairs where id1=@p0 union all select id1, modif2, modif1 from pairs where id2=@p0", id))
            using (SQLiteDataReader r = cmd.ExecuteReader())
            {
                if (!r.Read())
                    return null;
                myModif = new DateTime(r.GetInt64(1));
                otherModif = new DateTime(r.GetInt64(2));
                return r.GetString(0);
            }
        }

        /// <summary>Removes every pair that holds the id.</summary>
        public void DeleteId(string id)
        {
            Exec("delete from pairs where id1=@p0 or id2=@p0", id);
        }

        /// <summary>Pairs the two ids, replacing any earlier pair of either.</summary>
        public void RegisterPair(string id1, DateTime modif1, string id2, DateTime modif2)
        {
            DeleteId(id1);
            DeleteId(id2);
            Exec("insert into pairs (id1, modif1, id2, modif2) values (@p0, @p1, @p2, @p3)", id1, modif1.Ticks, id2, modif2.Ticks);
        }

        public void Finish()
        {
            conn.Close();
        }
    }
}
