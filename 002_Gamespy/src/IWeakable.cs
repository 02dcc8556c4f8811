/*
 * Lets an object expose a WeakReference to itself that other code can read or replace.
 */
using System;


public interface IWeakable
{
	WeakReference weakSelfReference	{get; set;}
}
