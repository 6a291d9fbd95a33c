/*
 * Wraps the OnlineUsers table through OLE DB, using the connection string from the "strConn" app
 * setting. Each method creates its own connection, runs one parameterized command, and closes the
 * connection in a finally block. A row whose UserId is "大家" is treated as a fixed entry: Count
 * skips it and DeleteAllUser leaves it in place. InsertUser calls IsExist first, so a UserId can
 * appear only once across all rooms. GetUser returns the default view of a freshly filled DataSet.
 */
using System;
using System.Data;
using System.Data.OleDb;
using Microsoft.VisualBasic;

namespace nsChat
{
	public class DataUsers
	{
		private string _strConn;//ConnectionString

		//构造函数
		public DataUsers()
		{
			_strConn=System.Configuration.ConfigurationSettings.AppSettings["strConn"];
  		}
  		
		//查询某个聊天室下的所有在线会员
		public DataView GetUser(string strChatRoom)
		{
			OleDbDataAdapter da;
			OleDbConnection conn=new OleDbConnection(_strConn);
			DataSet ds;
			DataView dv;
			string strSql="Select * From OnlineUsers Where ChatRoom=@ChatRoom";
			da=new OleDbDataAdapter(strSql,conn);
			da.SelectCommand.Parameters.Add(new OleDbParameter("@ChatRoom",OleDbType.VarWChar));
			// A null room name is sent as an empty string instead of a null parameter value.
			da.SelectCommand.Parameters["@ChatRoom"].Value =strChatRoom ?? "";
			ds=new DataSet();
			// The connection is never opened here; Fill opens the closed connection and closes it
			// again after loading.
			da.Fill(ds,"OnlineUsers");
			dv=ds.Tables["OnlineUsers"].DefaultView ;
			return(dv);
		}
		
		//返回某个聊天室下的在线会员总人数,大家不算在内
		public int Count(string strChatRoom)
		{
			OleDbCommand cmd;
			OleDbConnection conn=new OleDbConnection(_strConn);
			int a,total;
			string strSql="Select Count(*) As total From OnlineUsers Where ChatRoom=@ChatRoom And UserId<>'大家'";
			cmd=new OleDbCommand(strSql,conn);
			cmd.Parameters.Add(new OleDbParameter("@ChatRoom",OleDbType.VarWChar));
			cmd.Parameters["@ChatRoom"].Value =strChatRoom ?? "";
			conn.Open();
			try {
				// ExecuteScalar returns the single Count(*) value, which is converted to int.
				total=Convert.ToInt32(cmd.ExecuteScalar());
			} finally {
				conn.Close();
			}
			a=total;
			return(a);
		}
		
		//判断某个用户是否已经存在
		public bool IsExist(string strUserId)
		{
			OleDbCommand cmd;
			OleDbConnection conn=new OleDbConnection(_strConn);
			int total;
			bool a;
			// The filter has no room condition, so a user present in any room counts.
			string strSql="Select Count(*) As total From OnlineUsers Where UserId=@UserId";
			cmd=new OleDbCommand(strSql,conn);
			cmd.Parameters.Add(new OleDbParameter("@UserId",OleDbType.VarWChar));
			cmd.Parameters["@UserId"].Value =strUserId ?? "";
			conn.Open();
			try {
				total=Convert.ToInt32(cmd.ExecuteScalar());
			} finally {
				conn.Close();
			}
			if (total>0){
				a=true;
			} else {
				a=false;
			}
			return (a);
		}

		//添加某个聊天室下的会员
		public bool InsertUser(string strUserId,string strIP,string strChatRoom,DateTime dtmLogTime)
		{
			bool a;
			OleDbCommand cmd;
			OleDbConnection conn=new OleDbConnection(_strConn);
			string strSql="Insert Into OnlineUsers(UserId,IP,ChatRoom,LogTime) Values(@UserId,@IP,@ChatRoom,@LogTime)";
			// The existence check runs on its own connection before this one is opened; a
			// duplicate returns false and inserts nothing.
			if (IsExist(strUserId)) {
				a=false;} 
			else {
				cmd=new OleDbCommand(strSql,conn);
				// OLE DB binds parameters by position, so they are added in the same order as the
				// placeholders in the Values list. The sizes 20, 15 and 4 cap the lengths of the
				// user id, IP and room.
				cmd.Parameters.Add(new OleDbParameter("@UserId",OleDbType.VarWChar,20));
				cmd.Parameters["@UserId"].Value =strUserId;
				cmd.Parameters.Add(new OleDbParameter("@IP",OleDbType.VarWChar,15));
				cmd.Parameters["@IP"].Value =strIP;
				cmd.Parameters.Add(new OleDbParameter("@ChatRoom",OleDbType.VarWChar,4));
				cmd.Parameters["@ChatRoom"].Value =strChatRoom;
				cmd.Parameters.Add(new OleDbParameter("@LogTime",OleDbType.Date));
				cmd.Parameters["@LogTime"].Value=dtmLogTime;
				conn.Open();
				try {
					cmd.ExecuteNonQuery();
				} finally {
					conn.Close();
				}
			 	a=true;
			}
			return(a);
		}

		//删除某个会员
		public void DeleteUser(string strUserId)
		{
			OleDbCommand cmd;
			OleDbConnection conn=new OleDbConnection(_strConn);
			// Deletes the user's rows in every room, since only UserId is filtered.
			string strSql="Delete from OnlineUsers Where UserId=@UserId";
			cmd=new OleDbCommand(strSql,conn);
			cmd.Parameters.Add(new OleDbParameter("@UserId",OleDbType.VarWChar));
			cmd.Parameters["@UserId"].Value =strUserId ?? "";
			conn.Open();
			try {
				cmd.ExecuteNonQuery();
			} finally {
				conn.Close();
			}
		}

		//将所有聊天室内的所有会员都挤下去，大家除外
		public void DeleteAllUser(){
			OleDbCommand cmd;
			OleDbConnection conn=new OleDbConnection(_strConn);
			// Keeps the "大家" row so it stays listed for every room.
			string strSql="Delete from OnlineUsers Where UserId<>'大家'";
			cmd=new OleDbCommand(strSql,conn);
			conn.Open();
			try {
				cmd.ExecuteNonQuery();
			} finally {
				conn.Close();
			}
		}

	}
}
