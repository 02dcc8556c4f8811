using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Walks the first count entries of a shared pool array; Current before MoveNext or after the end
/// indexes out of range.
/// </summary>
public class ComponentManagerEnum<BehaviorType> : IEnumerator, IDisposable, IEnumerator<BehaviorType> where BehaviorType : Component
{
	protected BehaviorType[] componentPool;
	protected int componentCount;
	
	protected int iteratorIndex = -1;

	//===============================================================
    public ComponentManagerEnum(BehaviorType[] components, int count)
    {
		componentPool = components;
		componentCount = count;	    
    }

	//===============================================================
	object IEnumerator.Current
	{
		get { return componentPool != null ? componentPool[iteratorIndex] : null; }
	}
	
	//===============================================================
    public void Dispose()
    {
		//nothing to do.
    }

	//===============================================================
    public bool MoveNext()
    {
		if ( iteratorIndex < (componentCount - 1) )
		{
			++iteratorIndex;
			return true;
		}
		else
		{
			return false;
		}
    }

	//===============================================================
    public void Reset()
    {
		iteratorIndex = -1;
    }

	//===============================================================
    public BehaviorType Current
    {
		get { return componentPool != null ? componentPool[iteratorIndex] : null; }
	}
}


public class ComponentManager<BehaviorType> : IEnumerable, IEnumerable<BehaviorType> where BehaviorType : Component
{
    public delegate void OnComponentAdded( BehaviorType component );
	public event OnComponentAdded ComponentAddedEvent;
	
	public delegate void OnComponentRemoved( BehaviorType component );
	public event OnComponentRemoved ComponentRemovedEvent;
	
	public BehaviorType[] componentPool;
	protected int componentCount;
	
	public ComponentManager()
	{
	}
	
	//Implementation of IEnumerable functions.
	//This for some reason defaults to returning the non-generic type, which needs to be manuall cast
	//back when you are looping through your collection.
	IEnumerator IEnumerable.GetEnumerator()
    {
        // The enumerator holds the current array and count, so adds or removes during iteration
        // can skip or repeat entries.
        return new ComponentManagerEnum<BehaviorType>(componentPool, componentCount);
    }
	
	//typedef override the above function so that when you iterate you call the proper enumerator
	//rather than the non-generic "IEnumerator"
	public IEnumerator<BehaviorType> GetEnumerator()
	{
    	return new ComponentManagerEnum<BehaviorType>(componentPool, componentCount);
	}

	public BehaviorType this[int index]
	{
		get { return componentPool[index]; }	
	}
	
	public int ComponentCount
	{
		get { return componentCount; }
	}
	
	/// <summary>
	/// Must be called before any add, clear or remove, since those dereference componentPool; a
	/// second call drops the previous contents without raising removal events.
	/// </summary>
	public void Allocate( int componentMax )
	{
		componentPool = new BehaviorType[componentMax];
		componentCount = 0;
	}
	
	public void Clear()
	{
		for ( int i = 0; i < componentPool.Length; ++i )
		{
			componentPool[i] = null;
		}
		componentCount = 0;
	}

	// Add a new component to the collection
	public bool AddComponent( BehaviorType component )
	{
		// A full pool rejects the add and raises no event; duplicates are not checked.
		if ( componentCount < componentPool.Length )
		{
			++componentCount;
			componentPool[componentCount-1] = component;
			
            if ( ComponentAddedEvent != null )
            {
                ComponentAddedEvent(componentPool[componentCount - 1]);
            }

			return true;
		}
		return false;
	}
	
	// Add a new component to the collection
	public bool AddComponents( BehaviorType[] components  )
	{
		// All-or-nothing capacity check: nothing is added unless every component fits.
		if( (componentCount + components.Length) <= componentPool.Length )
		{
			for(int i = 0; i < components.Length; i++)
			{
				AddComponent(components[i]);
			}
			
			return true;
		}
		return false;
	}
	
	// Remove a component from the collection
	public bool RemoveComponent( BehaviorType component )
	{
		for ( int i = 0; i < componentCount; ++i )
		{
			if (componentPool[i] == component)
			{
				RemoveComponentAtIndex( i );
				
				return true;
			}

		}
		return false;
	}

	// Remove a component from the collection
	public bool RemoveComponents( BehaviorType[] components  )
	{
		bool success = true;
		for(int i = 0; i < components.Length; i++)
		{
			// success ends false when any component was not found in the pool.
			if( !RemoveComponent(components[i]) )
			{
				success = false;
			}
		}
		return success;
	}

	// Check to find out if the passed Behavior is being managed by us
	public bool ContainsComponent( BehaviorType component )
	{
		for ( int i = 0; i < componentCount; ++i )
		{
			if( componentPool[i] == component )
			{
				return true;
			}
		}
		return false;
	}

	protected void RemoveComponentAtIndex ( int index )
	{
		if ( index > -1 )
		{
			//Inform the sub class that we are being cleared
			if (ComponentRemovedEvent != null)
			{
				// The removal event fires before the slot is shifted out, so handlers still see
				// the component in the pool.
				ComponentRemovedEvent(this.componentPool[index]);
			}

			//remove the slot by popping the values up by one index.
			for ( ; index < componentCount; ++index )
			{
				// Shifting keeps the pool contiguous and ordered; the last occupied slot is nulled
				// so the array holds no stale reference.
				componentPool[index] = index < (componentCount - 1) ? componentPool[index+1] : null;	
			}

			--componentCount;
		}
	}

	
	public void TestForDuplicateComponents( bool errorOnDetection )
	{
	}
}
