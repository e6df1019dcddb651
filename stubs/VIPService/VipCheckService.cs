// Stand-in for the VIP-check web service (WWW host www.vip-service.example, checkVIP.do?tel=...).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VIPService
{
	public static class VipCheckService
	{
		private static readonly HashSet<string> members = new HashSet<string>();

		public static void Reset()
		{
			members.Clear();
			WWW.Hosts["www.vip-service.example"] = Check;
		}

		public static void RegisterActive(string tel)
		{
			members.Add(tel);
		}

		private static string Check(WWWRequest request)
		{
			Uri uri = new Uri(request.url);
			if (uri.AbsolutePath != "/api/checkVIP.do")
			{
				throw new Exception("404 Not Found");
			}
			string tel = Uri.UnescapeDataString(uri.Query.Replace("?tel=", ""));
			return "<result><active>" + (members.Contains(tel) ? "true" : "false") + "</active></result>";
		}
	}
}
