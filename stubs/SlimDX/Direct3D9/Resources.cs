// Stand-in for SlimDX.Direct3D9's resources (vertex and index buffers, vertex declarations,
// textures, surfaces) and the Light and Material structures: plain stand-ins that hold what is
// set and draw nothing. Lock() on a buffer gives a DataStream over the buffer's own bytes, so
// what is written stays in the buffer. Only the members the program calls.
using System;
using System.IO;

namespace SlimDX.Direct3D9
{
	public class VertexBuffer : ComObject
	{
		private readonly byte[] data;

		public VertexBuffer(Device device, int sizeInBytes, Usage usage, VertexFormat format, Pool pool)
		{
			data = new byte[sizeInBytes];
		}

		/// <summary>A stream over sizeInBytes bytes from offsetInBytes on; a size of 0 means up to the end.</summary>
		public DataStream Lock(int offsetInBytes, int sizeInBytes, LockFlags flags)
		{
			return new DataStream(data, offsetInBytes, sizeInBytes == 0 ? data.Length - offsetInBytes : sizeInBytes);
		}

		public Result Unlock()
		{
			return Result.Ok;
		}
	}

	public class IndexBuffer : ComObject
	{
		private readonly byte[] data;

		public IndexBuffer(Device device, int sizeInBytes, Usage usage, Pool pool, bool sixteenBit)
		{
			data = new byte[sizeInBytes];
		}

		/// <summary>A stream over sizeInBytes bytes from offsetInBytes on; a size of 0 means up to the end.</summary>
		public DataStream Lock(int offsetInBytes, int sizeInBytes, LockFlags flags)
		{
			return new DataStream(data, offsetInBytes, sizeInBytes == 0 ? data.Length - offsetInBytes : sizeInBytes);
		}

		public Result Unlock()
		{
			return Result.Ok;
		}
	}

	public struct VertexElement
	{
		public short Stream;
		public short Offset;
		public DeclarationType Type;
		public DeclarationMethod Method;
		public DeclarationUsage Usage;
		public byte UsageIndex;

		public VertexElement(short stream, short offset, DeclarationType declarationType, DeclarationMethod declarationMethod, DeclarationUsage declarationUsage, byte usageIndex)
		{
			Stream = stream;
			Offset = offset;
			Type = declarationType;
			Method = declarationMethod;
			Usage = declarationUsage;
			UsageIndex = usageIndex;
		}

		/// <summary>The marker that ends a declaration (D3DDECL_END: stream 0xFF, type Unused).</summary>
		public static VertexElement VertexDeclarationEnd
		{
			get { return new VertexElement(0xFF, 0, DeclarationType.Unused, DeclarationMethod.Default, DeclarationUsage.Position, 0); }
		}
	}

	public class VertexDeclaration : ComObject
	{
		private readonly VertexElement[] elements;

		public VertexDeclaration(Device device, VertexElement[] elements)
		{
			this.elements = elements;
		}
	}

	public class BaseTexture : ComObject
	{
	}

	public class Texture : BaseTexture
	{
		/// <summary>The stand-in reads no image; a path that is not there fails as it would on a device.</summary>
		public static Texture FromFile(Device device, string fileName, Usage usage, Pool pool)
		{
			if (!File.Exists(fileName))
			{
				throw new FileNotFoundException(fileName);
			}
			return new Texture();
		}
	}

	public class Surface : ComObject
	{
	}

	public struct Light
	{
		public LightType Type;
		public Color4 Diffuse;
		public Vector3 Direction;
	}

	public struct Material
	{
		public Color4 Diffuse;
		public Color4 Ambient;
	}
}
