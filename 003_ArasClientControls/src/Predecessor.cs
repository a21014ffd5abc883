/*
 * Holds one dependency link: a task paired with one of four start/finish precedence kinds, both
 * set by the constructor.
 */
using System;
using Aras.Client.Controls;

namespace Aras.Client.Controls
{
	class Predecessor
	{
		public enum Type { StartToStart, StartToFinish, FinishToStart, FinishToFinish };
		
		public Predecessor.Type Precedence;
		public Task Task;
		
		public Predecessor (Predecessor.Type Precedence, Task Task) 
		{
			this.Task = Task;
			this.Precedence = Precedence;
		}
	}
}
