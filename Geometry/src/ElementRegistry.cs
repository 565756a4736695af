/*
 * Keeps a list of ElementEntry objects that can be searched by reference. It holds two multicast
 * handler chains that are extended without locks, and a wrapper that parses a date string when
 * check XOR key is 13.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Threading;

namespace Geometry
{
	public class ElementRegistry
	{
		private List<ElementEntry> elements;

		private ElementHandler addedHandlers;

		private ElementHandler removedHandlers;

		[System.Runtime.CompilerServices.SpecialName]
		public void AddHandler(ElementHandler handler)
		{
			// This is a compare-and-swap loop. It combines the handler onto a snapshot and
			// publishes the result only if the field still holds that snapshot; otherwise it
			// retries with the newer value, so concurrent calls are not lost.
			ElementHandler current = addedHandlers;
			ElementHandler previous;
			ElementHandler value;
			do
			{
				previous = current;
				value = (ElementHandler)Delegate.Combine(previous, handler);
				current = Interlocked.CompareExchange(ref addedHandlers, value, previous);
			}
			while (current != previous);
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void RemoveHandler(ElementHandler handler)
		{
			ElementHandler current = removedHandlers;
			ElementHandler previous;
			ElementHandler value;
			do
			{
				previous = current;
				value = (ElementHandler)Delegate.Combine(previous, handler);
				current = Interlocked.CompareExchange(ref removedHandlers, value, previous);
			}
			while (current != previous);
		}

		public ElementRegistry()
		{
			elements = new List<ElementEntry>();
		}

		/// <summary>
		/// Returns -1 when the entry is absent.
		/// </summary>
		public int IndexOfElement(ElementEntry entry)
		{
			return elements.IndexOf(entry);
		}

		[SecuritySafeCritical]
		static ElementRegistry()
		{
			Bootstrap.Initialize();
		}

		internal static DateTime ParseTimestamp(string text, int key, int check)
		{
			switch (check ^ key)
			{
			case 13:
				return DateTime.Parse(text);
			default:
				return default(DateTime);
			}
		}
	}
}
