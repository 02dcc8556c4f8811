/*
 * A growable set of non-negative integers, stored as bits in 32-bit words. Set and Flip grow the
 * word array to fit the highest index they touch, then rescan every word to recompute the count of
 * set bits and the length, which is one past the highest set bit. Get past the end of the array
 * returns false without growing it. A negative single index or fromIndex throws
 * IndexOutOfRangeException.
 */
using System;
using System.Text;

public class BitSet {
	
	private const int BITS_PER_WORD = 32;
	
	private int[] words;
	/// <summary>
	/// cardinality counts the set bits. length is the highest set bit plus 1, so it is 0 for a new
	/// or emptied set whatever the value of words.Length.
	/// </summary>
	private int cardinality;
	private int length;
	
	public BitSet() {
		words = new int[0];
		cardinality = 0;
		length = 0;
	}
	
	/// <summary>
	/// numBits only presizes the array; for example, 40 bits gives 2 words. Length stays 0.
	/// </summary>
	public BitSet( int numBits ) {
		words = new int[BitCountToWordCount( numBits )];
		cardinality = 0;
		length = 0;
	}
	
	public int Cardinality {
		get { return cardinality; }
	}
	
	public bool IsEmpty {
		get { return length == 0; }
	}
	
	public int Length {
		get { return length; }
	}
	
	public void Clear() {
		for( int i = 0; i < words.Length; i++ ) {
			words[i] = 0;
		}
		cardinality = 0;
		length = 0;
	}
	
	public void Flip( int bitIndex ) {
		if( bitIndex < 0 ) {
			throw new IndexOutOfRangeException();
		}
		GrowToBitIndex( bitIndex );
		
		int wordNum = bitIndex / BITS_PER_WORD;
		int b = bitIndex % BITS_PER_WORD;
		
		words[wordNum] ^= 1 << (b & 0x1F);
		UpdateCardinalityAndLength();
	}
	
	public void Flip( int fromIndex, int toIndex ) {
		if( fromIndex < 0 ) {
			throw new IndexOutOfRangeException();
		}
		
		// The range includes both ends. If fromIndex is greater than toIndex, no bits change.
		GrowToBitIndex( toIndex );
		for( int bitIndex = fromIndex; bitIndex <= toIndex; bitIndex++ ) {
			int wordNum = bitIndex / BITS_PER_WORD;
			int b = bitIndex % BITS_PER_WORD;
			
			words[wordNum] ^= 1 << (b & 0x1F);
		}
		UpdateCardinalityAndLength();
	}
	
	public bool Get( int bitIndex ) {
		if( bitIndex < 0 ) {
			throw new IndexOutOfRangeException();
		}
		int wordNum = bitIndex / BITS_PER_WORD;
		if( wordNum < words.Length ) {
			int b = bitIndex % BITS_PER_WORD;
			return (words[wordNum] & (1 << b)) != 0;
		} else {
			return false;
		}
	}
	
	public void Set( int bitIndex ) {
		Set( bitIndex, true );
	}
	
	public void Set( int bitIndex, bool value ) {
		if( bitIndex < 0 ) {
			throw new IndexOutOfRangeException();
		}
		GrowToBitIndex( bitIndex );
		
		int wordNum = bitIndex / BITS_PER_WORD;
		int b = bitIndex % BITS_PER_WORD;
		
		if( value ) {
			words[wordNum] |= 1 << (b & 0x1F);
		} else {	
			words[wordNum] &= ~(1 << (b & 0x1F));
		}
		UpdateCardinalityAndLength();
	}
	
	public void Set( int fromIndex, int toIndex ) {
		Set( fromIndex, toIndex, true );
	}
	
	public void Set( int fromIndex, int toIndex, bool value ) {
		if( fromIndex < 0 ) {
			throw new IndexOutOfRangeException();
		}
		GrowToBitIndex( toIndex );
		for( int bitIndex = fromIndex; bitIndex <= toIndex; bitIndex++ ) {
			int wordNum = bitIndex / BITS_PER_WORD;
			int b = bitIndex % BITS_PER_WORD;
			if( value ) {
				words[wordNum] |= 1 << (b & 0x1F);
			} else {
				words[wordNum] &= ~(1 << (b & 0x1F));
			}
		}
		UpdateCardinalityAndLength();
	}
	
	public override string ToString() {
		StringBuilder sb = new StringBuilder();
		bool first = true;
		sb.Append( "{" );
		for( int i = 0; i < words.Length; i++ ) {
			int word = words[i];
			for( int j = 0; j < BITS_PER_WORD; j++ ) {
				int mask = 1 << j;
				if( (word & mask) != 0 ) {
					if( !first ) {
						sb.Append( ", " );
					}
					int bitNum = i * BITS_PER_WORD + j;
					sb.Append( bitNum );
					first = false;
				}
			}
		}
		sb.Append( "}" );
		return sb.ToString();
	}
	
	// Grow the word array so that it can hold the given bit index.
	private void GrowToBitIndex( int bitIndex ) {
		if( bitIndex >= 0 ) {
			int requiredSize = BitCountToWordCount( bitIndex + 1 );
			if( requiredSize > words.Length ) {
				int[] tempArray = new int[requiredSize];
				for( int i = 0; i < words.Length; i++ ) {
					tempArray[i] = words[i];
				}
				words = tempArray;
			}
		}
	}
	
	/// <summary>
	/// This is a full rescan after every change. For example, with bits 3 and 40 set it gives
	/// cardinality 2 and length 41. The unsigned shift avoids sign extension, which would keep a
	/// word with bit 31 set from ever reaching 0.
	/// </summary>
	private void UpdateCardinalityAndLength() {
		cardinality = 0;
		length = 0;
		for( int i = 0; i < words.Length; i++ ) {
			int w = words[i];
			int j = 0;
			while( w != 0 ) {
				if( (w & 1) != 0 ) {
					cardinality++;
					length = i * BITS_PER_WORD + j + 1;
				}
				w = (int)((uint)w >> 1);
				j++;
			}
		}
	}
	
	private static int BitCountToWordCount( int bitCount ) {
		// Rounds up, so 33 bits gives (33 + 31) / 32 = 2 words.
		return (bitCount + (BITS_PER_WORD - 1)) / BITS_PER_WORD;
	}
}
