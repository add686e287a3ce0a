/*
 * Awaits a task without blocking the caller and logs any exception, with its context label, to
 * Unity's console.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;

public static class AsyncHelper
{
	public static async void RunAndLogException(this Task task, string ctx)
	{
		try
		{
			await task;
		}
		catch (Exception exception)
		{
			Debug.LogError("Async exception (" + ctx + ")");
			Debug.LogException(exception);
		}
	}
}
