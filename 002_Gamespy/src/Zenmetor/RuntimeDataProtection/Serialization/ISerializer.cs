/*
 * Writes an object to a Stream and reads one back as a given Type.
 */
using System;
using System.IO;

namespace Zenmetor.RuntimeDataProtection.Serialization
{
	public interface ISerializer
	{
		void Serialize( Stream stream, object obj );
		object Deserialize( Stream stream, Type type );
	}
}
