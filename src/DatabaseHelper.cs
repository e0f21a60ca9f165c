/*
 * Stores and looks up image records and user rows in a SQLite file named pop.db in the process's
 * current directory. Every public method opens its own connection through getSqlConnection, runs
 * one parameterized statement against the popimages or popusers table, and closes the connection
 * in a finally block. No connection or other state is shared between calls. Images are matched by
 * name together with either their size or their owning user id, and users are looked up by id or
 * by email.
 */
using System;
using System.Data.SQLite;
using System.Linq;



namespace PopImagesParserNET
{
    class DatabaseHelper
    {
        /// <summary>
        /// Returns true when at least one row for that user's image got the new comment. False
        /// means no row matched both the name and the user.
        /// </summary>
        public bool updateComment(String comment,String image,long userId)
        {
            SQLiteConnection sql_con = this.getSqlConnection();
            SQLiteCommand sql_cmd;
            String query = "update popimages set comment=@comment where name=@image and popuser=@user;";
            bool found = false;
            try
            {
                using(sql_cmd = new SQLiteCommand(query,sql_con))
                {
                    sql_cmd.Parameters.AddWithValue("@comment", comment);
                    sql_cmd.Parameters.AddWithValue("@image", image);
                    sql_cmd.Parameters.AddWithValue("@user", userId);
                    int rows=sql_cmd.ExecuteNonQuery();
                    if (rows > 0)
                        found = true;

                }
            }
            finally
            {
                sql_con.Close();
            }
            return found;
        }

        /// <summary>
        /// Convert.ToString turns a null scalar into an empty string. So when no row matches,
        /// callers get "" rather than null.
        /// </summary>
        public String findComment(String image,long userId)
        {
            SQLiteConnection sql_con = this.getSqlConnection();
            String query = "select comment from popimages where name=@name and popuser=@popuser";
            String comment = null;
            try
            {
                using(SQLiteCommand cmd = new SQLiteCommand(query,sql_con))
                {
                    cmd.Parameters.AddWithValue("@name", image);
                    cmd.Parameters.AddWithValue("@popuser", userId);
                    comment = Convert.ToString(cmd.ExecuteScalar());
                }
            }
            finally
            {
                sql_con.Close();
            }
            return comment;

        }

        /// <summary>
        /// The scalar is cast directly, so an id with no row gives null, which replaces the ""
        /// default.
        /// </summary>
        public String findEmail(long id)
        {
            String email="";
            SQLiteConnection sql_con = this.getSqlConnection();
            String query = "select email from popusers where id=@id";
            try
            {
                using(SQLiteCommand cmd = new SQLiteCommand(query,sql_con))
                {
                    cmd.Parameters.AddWithValue("@id",id);
                    email = (String)cmd.ExecuteScalar();
                }
            }
            finally
            {
                sql_con.Close();
            }
            return email;

        }

        /// <summary>
        /// Reports whether any row has this exact name and size, whatever its user. ExecuteScalar
        /// returns null only when no row matches.
        /// </summary>
        public bool findImage(String name, long size)
        {
            bool found = false;
            SQLiteConnection sql_con = this.getSqlConnection();
            String query = "select popuser from popimages where name=@name and size=@size";
            try
            {
                using(SQLiteCommand cmd = new SQLiteCommand(query, sql_con))
                {
                    cmd.Parameters.AddWithValue("@name", name);
                    cmd.Parameters.AddWithValue("@size", size);
                    object scalar = cmd.ExecuteScalar();

                    if (scalar != null)
                        found = true;

                }
            }
            finally
            {
                sql_con.Close();
            }
            return found;
        }

        /// <summary>
        /// Convert.ToInt64 maps a null scalar to 0, so an unknown email returns 0. The -1 default
        /// is overwritten whenever the query completes.
        /// </summary>
        public long getUserId(String email)
        {
            long user_id = -1;
            SQLiteConnection sql_con = this.getSqlConnection();
            String query = "select id from popusers where email=@email";
            try
            {
                using (SQLiteCommand cmd = new SQLiteCommand(query, sql_con))
                {
                    cmd.Parameters.AddWithValue("@email", email);
                    user_id = Convert.ToInt64(cmd.ExecuteScalar());

                }
            }
            finally
            {
                sql_con.Close();
            }
            return user_id;
        }
        

        /// <summary>
        /// Opens and returns a live connection that the caller owns and must close. The path comes
        /// from Environment.CurrentDirectory, so changing the working directory changes which
        /// database file is used.
        /// </summary>
        private SQLiteConnection getSqlConnection()
        {
            String appPath = Environment.CurrentDirectory;
            String dataSource = "data source="+appPath+"\\pop.db;version=3";
            SQLiteConnection sql_con = new SQLiteConnection(dataSource);
            sql_con.Open();
            return sql_con;
        }

        public void saveImage(String name, long size, String comment, long userId)
        {
            // Inserts one row unconditionally. Nothing here checks whether the same name and size
            // already exist.
            String query = "insert into popimages(name,size,comment,popuser) values(@name,@size,@comment,@user);";
            SQLiteConnection sql_con = this.getSqlConnection();
            try
            {
                using (SQLiteCommand cmd = new SQLiteCommand(query, sql_con))
                {
                    cmd.Parameters.AddWithValue("@name", name);
                    cmd.Parameters.AddWithValue("@size", size);
                    cmd.Parameters.AddWithValue("@comment",comment);
                    cmd.Parameters.AddWithValue("@user", userId);
                    cmd.ExecuteNonQuery();
                }
            }
            finally
            {
                sql_con.Close();
            }
        }
    }
}
