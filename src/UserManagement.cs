/*
 * Reports the operating system's user name as the display name, and a zero ID.
 */
using System;
using UnityEngine;

public static class UserManagement
{
	public static string GetUserDisplayName()
	{
		return Environment.UserName;
	}

	public static ulong GetSteamID()
	{
		return 0uL;
	}
}
