using System;

public static class ObjectLock
{
	/// <summary>
	/// Locked for as long as its condition holds; the condition is asked each time.
	/// </summary>
	public class ConditionalLock : IObjectLock
	{
		private readonly Func<bool> _condition;

		public ConditionalLock(Func<bool> condition)
		{
			_condition = condition;
		}

		public bool IsLocked
		{
			get { return _condition != null && _condition(); }
		}
	}
}
