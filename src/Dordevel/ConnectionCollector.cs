using System;
using System.Collections.Generic;

namespace Dordevel
{
	/// <summary>
	/// Keeps subscriptions so that they can be disposed together.
	/// </summary>
	public class ConnectionCollector
	{
		private List<IDisposable> connections = new List<IDisposable>();

		public IDisposable add
		{
			set { connections.Add(value); }
		}

		public void DisconnectAll()
		{
			foreach (IDisposable connection in connections)
				connection.Dispose();
			connections.Clear();
		}
	}
}
