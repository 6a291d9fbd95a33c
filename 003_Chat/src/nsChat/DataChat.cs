/*
 * Keeps each chat room's transcript as one HTML string in application state, keyed by the room
 * name. Joins, leaves, public lines and private lines each build a timestamped fragment and append
 * it with a leading "<br>" while holding the application lock. Private lines are wrapped in
 * 【sender对recipient】…〗 markers. When GetSay reads the transcript, a regex with the ReplaceCC
 * evaluator rewrites each marked block. It keeps the inner HTML, tagged [悄悄], only when the
 * current session's UserId is the sender or the recipient, and removes it otherwise. DeleteSay
 * resets a room to an empty string.
 */
using System;
using System.Web;
using System.Text.RegularExpressions ;
using Microsoft.VisualBasic;

namespace nsChat 
{
	public class DataChat
	{
		public DataChat()
		{
		}

		//某人进来
		public void UserCome(string strUserId,string strIP,string strChatRoom)
		{
			string strSay;
			string strHead;
			// The IP and user id are HTML-encoded, so angle brackets in them show as text instead
			// of adding markup to the shared transcript.
			strHead=DateTime.Now.ToShortTimeString()+"<font color='red'>来自" + HttpUtility.HtmlEncode(strIP) + "的";
			strSay=strHead + HttpUtility.HtmlEncode(strUserId) + "大驾光临</font>";
			// Lock makes the read-concatenate-write below atomic across concurrent requests;
			// without it two appends could each read the old text and one line would be lost. A
			// missing room entry is null, which concatenation treats as empty.
			HttpContext.Current.Application.Lock();
			HttpContext.Current.Application[strChatRoom]=HttpContext.Current.Application[strChatRoom] +"<br>"+ strSay;
			HttpContext.Current.Application.UnLock();
		}

		//某人出去
		public void UserGo(string strUserId,string strIP,string strChatRoom)
		{
			string strSay;
			string strHead;
			strHead=DateTime.Now.ToShortTimeString()+"<font color='red'>来自" + HttpUtility.HtmlEncode(strIP) + "的";
			strSay=strHead + HttpUtility.HtmlEncode(strUserId) + "悄悄走了</font>";
			HttpContext.Current.Application.Lock();
			HttpContext.Current.Application[strChatRoom]=HttpContext.Current.Application[strChatRoom] +"<br>"+ strSay;
			HttpContext.Current.Application.UnLock();
		}

		//某人说话
		public void AddSay(string strUserId,string strToWho,string strSay,string strSayColor,string strNameColor,string strEmote,string strChatRoom)
		{
			string strShow;
			string strHead;
			strSay=strSay.Replace("【","").Replace("】","").Replace("〗","");//过滤掉用来描述"悄悄说"的字符
			// "大家" stands for everyone and adds no target text; any other name becomes "对" plus
			// the encoded name.
			if(strToWho=="大家"){strToWho="";} else {strToWho="对" + HttpUtility.HtmlEncode(strToWho);}
			strHead=DateTime.Now.ToShortTimeString()+"<font color='" + HttpUtility.HtmlEncode(strNameColor) + "'>" + HttpUtility.HtmlEncode(strUserId) + "</font>" + strToWho + HttpUtility.HtmlEncode(strEmote) + "说：<font color='" + HttpUtility.HtmlEncode(strSayColor) + "'>";
			strShow=strHead + HttpUtility.HtmlEncode(strSay) + "</font>";
			HttpContext.Current.Application.Lock();
			HttpContext.Current.Application[strChatRoom]=HttpContext.Current.Application[strChatRoom] +"<br>"+ strShow;
			HttpContext.Current.Application.UnLock();
		}

		//悄悄话
		public void AddPriSay(string strUserId,string strToWho,string strSay,string strSayColor,string strNameColor,string strEmote,string strChatRoom)
		{
			string strShow;
			string strHead;
			// Removing the marker characters means typed text cannot open or close a private
			// block; otherwise a 〗 in the message would end the block early in GetSay's regex.
			strSay=strSay.Replace("【","").Replace("】","").Replace("〗","");//过滤掉用来描述"悄悄说"的字符
			strHead=DateTime.Now.ToShortTimeString()+"<font color='" + HttpUtility.HtmlEncode(strNameColor) + "'>" + HttpUtility.HtmlEncode(strUserId) + "</font>" + HttpUtility.HtmlEncode(strEmote) + "对" + HttpUtility.HtmlEncode(strToWho) + "说：<font color='" + HttpUtility.HtmlEncode(strSayColor) + "'>";
			strShow=strHead + HttpUtility.HtmlEncode(strSay) + "</font>";
			// For sender A and recipient B the stored line is "【A对B】" + HTML + "〗", which GetSay
			// later unwraps or drops.
			strShow="【" + strUserId +  "对" + strToWho + "】" + strShow + "〗";
			HttpContext.Current.Application.Lock();
			HttpContext.Current.Application[strChatRoom]=HttpContext.Current.Application[strChatRoom] +"<br>"+ strShow;
			HttpContext.Current.Application.UnLock();
		}
 		
		//返回这个聊天室的话语
		public string GetSay(string strUserId, string strChatRoom)
		{
			string strSay;
			MatchEvaluator ev=new MatchEvaluator(ReplaceCC);//声明一个代表,它直接对应于在匹配过程中调用的方法
			strSay =Convert.ToString(HttpContext.Current.Application[strChatRoom]);
			// UserId stops at the first 对 or 】, ToWho runs to 】, and say runs to the first 〗. For
			// example, "<br>【A对B】hi〗" gives UserId A, ToWho B and say "hi".
			strSay=Regex.Replace(strSay,"<br>【(?<UserId>[^对】]*)对(?<ToWho>[^】]*)】(?<say>[^〗]*)〗",ev);
			return(strSay);
		}
		private string ReplaceCC(Match m)
		{
			string h;
			// Matching uses the session's UserId, so each viewer sees only the private lines they
			// sent or received.
			if(m.Groups["UserId"].Value==Convert.ToString(HttpContext.Current.Session["UserId"]) || m.Groups["ToWho"].Value==Convert.ToString(HttpContext.Current.Session["UserId"]) ) 
			{
				h="<br>[悄悄]"+m.Groups["say"].Value;
			} else {
				// Returning empty also removes the match's leading "<br>", leaving no blank line
				// behind.
				h="";
			};
			return(h);
		}
		
		//清空指定聊天室的缓存区中的话语内容
		public void DeleteSay(string strChatRoom)
		{
			HttpContext.Current.Application.Lock();
			HttpContext.Current.Application[strChatRoom]="";
			HttpContext.Current.Application.UnLock();
		}
	}
}
