// Stand-in for the maker's runtime data protection library (Zenmetor.RuntimeDataProtection):
// Encrypted<T> holds its value plainly, converting to and from T.
using System;

namespace Zenmetor.RuntimeDataProtection
{
	[Serializable]
	public struct Encrypted<T>
	{
		T value;

		Encrypted(T value)
		{
			this.value = value;
		}

		public static implicit operator T(Encrypted<T> encrypted)
		{
			return encrypted.value;
		}

		public static implicit operator Encrypted<T>(T value)
		{
			return new Encrypted<T>(value);
		}
	}
}
