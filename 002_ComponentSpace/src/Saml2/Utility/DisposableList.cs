using System;
using System.Collections.Generic;

namespace ComponentSpace.Saml2.Utility
{
	/// <summary>
	/// A list whose items are disposed when the list is disposed, unless they have been released.
	/// </summary>
	/// <typeparam name="T">The item type.</typeparam>
	internal class DisposableList<T> : IDisposable where T : IDisposable
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DisposableList{T}"/> class.
		/// </summary>
		/// <param name="list">The items.</param>
		public DisposableList(IList<T> list)
		{
			List = new List<T>(list);
		}

		/// <summary>
		/// Gets the items.
		/// </summary>
		/// <value>
		/// The items.
		/// </value>
		public List<T> List { get; private set; }

		/// <summary>
		/// Releases the items so they aren't disposed with the list.
		/// </summary>
		/// <returns>The items.</returns>
		public IList<T> Release()
		{
			var list = List;

			List = new List<T>();

			return list;
		}

		/// <summary>
		/// Disposes the items.
		/// </summary>
		public void Dispose()
		{
			foreach (var item in List)
			{
				item?.Dispose();
			}

			List.Clear();
		}
	}
}
