/*
 * Reads and writes a MySQL database for a chat table, a users table and a units table, all through
 * one shared connection. The chat and user methods run only if a caller has already opened the
 * connection with OpenConnection. Otherwise they return defaults and touch nothing. The unit
 * methods (Insert, Update, Delete, Select, SelectMin, Count) open the connection themselves and
 * close it afterwards. Because of that, a chat call made after a unit call finds the connection
 * closed until OpenConnection is called again. Query results come back as arrays of parallel
 * string lists, one list per column, where index i in every list belongs to the same row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MySql.Data.MySqlClient;

namespace Chat
{
    class Database
    {
        /// <summary>
        /// The single connection that every method uses; it is built once in Initialize and only
        /// opened or closed through OpenConnection and CloseConnection.
        /// </summary>
        protected MySqlConnection connection;
        private string server, database, uid, password;
        /// <summary>
        /// Tracks whether the connection is open; the chat methods test it directly and do nothing
        /// while it is false.
        /// </summary>
        private bool Open = false;

        /// <summary>
        /// The constructor only builds the connection object, so OpenConnection must be called
        /// before any chat method does real work.
        /// </summary>
        public Database()
        {
            Initialize();
        }

        /// <summary>
        /// The finalizer closes the connection if it is still open; when it is already closed,
        /// CloseConnection just reports success.
        /// </summary>
        ~Database()
        {
            CloseConnection();
        }

        //Initialize values
        private void Initialize()
        {
            server = "us-cdbr-azure-west-c.cloudapp.net";
            database = "my_game";
            uid = "<db-user>";
            password = "<db-password>";
            string connectionString = "Database=<db-name>;Data Source=us-cdbr-azure-west-c.cloudapp.net;User Id=<db-user>;Password=<db-password>";

            // Creating the connection object does not contact the server, so connection errors
            // only appear later, in OpenConnection.
            connection = new MySqlConnection(connectionString);
            Console.WriteLine("connection Successful");
        }

        /// <summary>
        /// Empties the units table, but only when the connection is already open.
        /// </summary>
        public virtual void Cleanup()
        {
            string query = "truncate my_game.units;";

            if (Open)
            {
                MySqlCommand cmd = new MySqlCommand(query, connection);
                cmd.ExecuteNonQuery();
            }
        }

        //open connection to database
        public bool OpenConnection()
        {
             // Returning early on an open connection means repeated calls neither reopen it nor
             // fail.
             if (Open)
             {
                return true;
            }
            else
            try
            {
                connection.Open();
                Console.WriteLine("Connection Opened");
                Open = true;
													
                return true;
            }
            catch (MySqlException ex)
            {
                // Error numbers 0 and 1045 print a message and any other MySqlException prints
                // nothing, but every MySqlException returns false and leaves Open false.
                switch (ex.Number)
                {
                    case 0:
                        Console.WriteLine("Cannot connect to server.  Contact administrator");
                        break;

                    case 1045:
                        Console.WriteLine("Invalid username/password, please try again");
                        break;
                }
                return false;
            }
        }

        //Close connection
        public virtual bool CloseConnection()
        {
             // An already closed connection counts as success, so callers can call this
             // repeatedly.
             if (!Open)
             {
                return true;
             }
			 else
			 {
			    try
			    {
				    connection.Close();
				    Open = false;
				    return true;
			    }
			    catch (MySqlException ex)
			    {
				    Console.WriteLine(ex.Message);
				    return false;
			    }
			}
        }

        /// <summary>
        /// Returns the username for the given ID, or an empty string when no row matches or the
        /// connection is closed; if several rows match, the last one read wins.
        /// </summary>
        public string getUserName(int userID)
        {
            string query = string.Format("select username from users where userID={0};", userID);
            string users = "";

            if (Open == true)
            {
                //Create Command
                MySqlCommand cmd = new MySqlCommand(query, connection);
                //Create a data reader and Execute the command
                MySqlDataReader dataReader = cmd.ExecuteReader();

                while (dataReader.Read())
                {
                    // Appending "" turns the column value into a string, so a NULL username
                    // becomes an empty string.
                    users = dataReader["username"] + "";
                }

                //close Data Reader
                dataReader.Close();
            }
            return users;
        }

        public void SendMessage(int userID, string Message)
        {
            // Collapses doubled single quotes, so "it''s" is stored as "it's"; the text is then
            // bound as a parameter.
            Message = Message.Replace("''", "'");
            // curtime() stores the server's current time of day, not a full date.
            string query = "insert into Chat (User,Text,Time) values (@user,@text,curtime())";

            if (Open == true)
            {
                MySqlCommand cmd = new MySqlCommand(query, connection);
                cmd.Parameters.AddWithValue("@user", userID);
                cmd.Parameters.AddWithValue("@text", Message);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Computes the next user ID as one past the highest existing ID, inserts a user row named
        /// "user" plus that ID, and returns the ID; with IDs 1, 2 and 5 it inserts (6,'user6') and
        /// returns 6. A closed connection returns 0 and inserts nothing.
        /// </summary>
        public int GetID()
        {
            string query = "select max(userID + 1) as userID from users;";
            int ID = 0;

            if (Open == true)
            {
                //Create Command
                MySqlCommand cmd = new MySqlCommand(query, connection);
                //Create a data reader and Execute the command
                MySqlDataReader dataReader = cmd.ExecuteReader();

                // The finally block closes the reader even if parsing throws, because the
                // connection cannot run the following insert while a reader is still open on it.
                try
                {
                    while (dataReader.Read())
                    {
                        ID = int.Parse(dataReader["userID"].ToString());
                    }
                }
                finally
                {
                    //close Data Reader
                    dataReader.Close();
                }

                query = string.Format("insert into users values ({0},'{1}')", ID, "user" + ID);

                cmd = new MySqlCommand(query, connection);
                cmd.ExecuteNonQuery();
            }
            return ID;
        }

        /// <summary>
        /// Returns three parallel lists of every chat row: index 0 holds the text, 1 the time and 2
        /// the user ID. A closed connection yields three empty lists.
        /// </summary>
        public List<string>[] GetMessage()
        {
            string query = "Select * from Chat";

            List<string>[] List = new List<string>[3];
            for (int i = 0; i < 3; i++)
            {
                List[i] = new List<string>();
            }

            if (Open == true)
            {
                //Create Command
                MySqlCommand cmd = new MySqlCommand(query, connection);
                //Create a data reader and Execute the command
                MySqlDataReader dataReader = cmd.ExecuteReader();

                while (dataReader.Read())
                {
                    List[0].Add(dataReader["Text"] + "");
                    List[1].Add(dataReader["Time"] + "");
                    List[2].Add(dataReader["User"] + "");
                }

                //close Data Reader
                dataReader.Close();
            }

            return List;
        }

        /// <summary>
        /// Removes every chat row, only when the connection is already open.
        /// </summary>
        public void DeleteChat()
        {
            string query = "truncate table chat;";

            if(Open == true)
            {
                MySqlCommand cmd = new MySqlCommand(query, connection);
                cmd.ExecuteNonQuery();
            }
        }
        //Insert statement
        protected void Insert(string TableName, string[] columnName, string[] Data )
        {
            // Builds a parameterised insert, for example table t, columns {A,B} and two values
            // give "INSERT INTO t ( A,B) VALUES(@p0,@p1);"; the placeholder count follows Data, so
            // it must match the column count.
            string query = "INSERT INTO "+ TableName +" ( ";
            foreach(string col in columnName)
            {
                query += col + ",";
            }
            // Removing the last character drops the trailing comma left by the loop.
            query = query.Remove(query.Length - 1, 1);
            query += ") VALUES(";
            for (int i = 0; i < Data.Length; i++)
            {
                query += "@p" + i + ",";
            }
            query = query.Remove(query.Length - 1, 1);
            query += ");";
            

            //open connection
            if (this.OpenConnection())
            {
                //create command and assign the query and connection to it
                MySqlCommand cmd = new MySqlCommand(query, connection);
                // Binds each value to the placeholder with the same index, so Data must be in the
                // same order as columnName.
                for (int i = 0; i < Data.Length; i++)
                {
                    cmd.Parameters.AddWithValue("@p" + i, Data[i]);
                }

                //Execute command
                cmd.ExecuteNonQuery();

                //close connection
                this.CloseConnection();
            }
        }

        //Parsing data into insert
        public void InsertUnits(string Data)
        {
            // Splits a space-separated record into the six unit columns in order; "tank 1 2 3 move
            // 4" gives Type tank, positions 1, 2 and 3, Action move and ClientID 4.
            string[] columnName = new string[6];

            string[] Segs = Data.Split(' ');

            columnName[0]="Type";
            // Backticks are needed in SQL because these column names contain spaces.
            columnName[1]="`Position x`";
            columnName[2]="`Position y`";
            columnName[3]="`Position z`";
            columnName[4]= "Action";
            columnName[5]="ClientID";

            Insert("units", columnName, Segs);
        }

        //Update statement
        protected void Update(string TableName, string[] columnName, string[] Data, string pkColumn, string index)
        {
            // Builds "UPDATE t SET a=@p0, b=@p1 WHERE pk = @index;" from the column names and
            // binds the matching Data entries plus the key value.
            string query = "UPDATE "+ TableName + " SET ";

            int i;

            for (i = 0; i < columnName.Length; i++)
            {
                query += ""+ columnName[i] +"=@p" + i + ", ";
            }

            // Drops the trailing ", " left after the last assignment.
            query = query.Remove(query.Length - 2, 2);
            query += " WHERE " + pkColumn + " = @index;";

            //Open connection
            if (this.OpenConnection())
            {
                var cmd = new MySqlCommand();
                cmd.CommandText = query;
                cmd.Connection = connection;
                // Only the first columnName.Length entries of Data are used, so Data must have at
                // least that many.
                for (i = 0; i < columnName.Length; i++)
                {
                    cmd.Parameters.AddWithValue("@p" + i, Data[i]);
                }
                cmd.Parameters.AddWithValue("@index", index);

                //Execute command
                cmd.ExecuteNonQuery();

                //close connection
                this.CloseConnection();
            }
        }

        //Delete statement
        public void Delete(string index)
        {
            // Deletes every unit row belonging to the given client ID.
            string query = "DELETE FROM my_game.units WHERE ClientID= @index";

            if (this.OpenConnection())
            {
                MySqlCommand cmd = new MySqlCommand(query, connection);
                cmd.Parameters.AddWithValue("@index", index);
                cmd.ExecuteNonQuery();
                this.CloseConnection();             
            }
        }

        //Select statement
        public List<string>[] Select(string query = "SELECT * FROM units")
        {
            //Create a list to store the result
            List<string>[] list = new List<string>[6];
            // Six parallel lists in the same column order InsertUnits writes; a custom query must
            // return all six column names, and a failed open returns the empty lists.
            for (int i = 0; i < 6; i++)
            {
                list[i] = new List<string>();
            }

            //Open connection
            if (this.OpenConnection() == true)
            {
                //Create Command
                MySqlCommand cmd = new MySqlCommand(query, connection);
                //Create a data reader and Execute the command
                MySqlDataReader dataReader = cmd.ExecuteReader();

                //Read the data and store them in the list
                while (dataReader.Read())
                {
                    list[0].Add(dataReader["Type"] + "");
                    // The reader looks up columns by their plain names, without the backticks the
                    // SQL text needs.
                    list[1].Add(dataReader["Position x"] + "");
                    list[2].Add(dataReader["Position y"] + "");
                    list[3].Add(dataReader["Position z"] + "");
                    list[4].Add(dataReader["Action"] + "");
                    list[5].Add(dataReader["ClientID"] + "");
                }

                //close Data Reader
                dataReader.Close();

                //close Connection
                this.CloseConnection();

                //return list to be displayed
                return list;
            }
            else
            {
                return list;
            }
        }

        public string SelectMin()
        {
            string query = "SELECT MIN(my_game.units.ClientID + 1) AS nextID FROM my_game.units LEFT JOIN my_game.units tf1 ON my_game.units.ClientID + 1 = tf1.ClientID WHERE tf1.ClientID IS NULL;";

            string result = "";


            // Finds the smallest ClientID+1 that is not itself an existing ClientID; with IDs 1, 2
            // and 4 the candidates 3 and 5 remain, so the result is 3.
            string query3 = "select min(my_game.units.ClientID + 1) AS nextID FROM my_game.units LEFT JOIN my_game.units tf1 ON my_game.units.ClientID + 1 = tf1.ClientID WHERE tf1.ClientID IS NULL;";
            //Open connection
            if (this.OpenConnection() == true)
            {
                //Create Command
                MySqlCommand cmd = new MySqlCommand(query3, connection);
                //Create a data reader and Execute the command
                MySqlDataReader dataReader = cmd.ExecuteReader();

                while (dataReader.Read())
                {
                     result = dataReader["nextID"] + "";
                   
                }

                //close Data Reader
                dataReader.Close();

                //close Connection
                this.CloseConnection();
            }
            
            // An empty units table makes MIN return NULL, which reads as an empty string, and a
            // failed open leaves it empty too; both cases return "0".
            if (result == "")
                result = "0";

            return result;
            
        }

        //Count statement
        public int Count()
        {
            // Count stays -1 when the connection cannot be opened, which tells callers that the
            // count is not a real row count.
            string query = "SELECT Count(*) FROM tableinfo";
            int Count = -1;

            //Open Connection
            if (this.OpenConnection() == true)
            {
                //Create Mysql Command
                MySqlCommand cmd = new MySqlCommand(query, connection);

                //ExecuteScalar will return one value
                Count = int.Parse(cmd.ExecuteScalar() + "");

                //close Connection
                this.CloseConnection();

                return Count;
            }
            else
            {
                return Count;
            }
        }

        //Backup
        public void Backup()
        {
        }

        //Restore
        public void Restore()
        {
        }
    }
}
