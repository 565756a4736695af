// Stand-in for SlimDX.Direct3D9's enums: the members the program uses, each with the numeric
// value of the Direct3D 9 API (D3DBLEND, D3DCULL, D3DFORMAT, D3DRENDERSTATETYPE, ...), because
// the program casts its own values and ints to them.
using System;

namespace SlimDX.Direct3D9
{
	/// <summary>D3DBLEND.</summary>
	public enum Blend
	{
		Zero = 1,
		One = 2,
		SourceColor = 3,
		InverseSourceColor = 4,
		SourceAlpha = 5,
		InverseSourceAlpha = 6,
		DestinationAlpha = 7,
		InverseDestinationAlpha = 8,
		DestinationColor = 9,
		InverseDestinationColor = 10,
		SourceAlphaSaturated = 11,
		/// <summary>The same value as SourceAlphaSaturated; one renderer calls it by this name.</summary>
		SourceAlphaSaturate = 11,
		BothSourceAlpha = 12,
		BothInverseSourceAlpha = 13,
		BlendFactor = 14,
		InverseBlendFactor = 15,
		SourceColor2 = 16,
		InverseSourceColor2 = 17
	}

	/// <summary>D3DCULL.</summary>
	public enum Cull
	{
		None = 1,
		Clockwise = 2,
		Counterclockwise = 3
	}

	/// <summary>D3DCLEAR_*.</summary>
	[Flags]
	public enum ClearFlags
	{
		Target = 1,
		ZBuffer = 2
	}

	/// <summary>D3DMATERIALCOLORSOURCE.</summary>
	public enum ColorSource
	{
		Material = 0,
		Color1 = 1,
		Color2 = 2
	}

	/// <summary>D3DCREATE_*.</summary>
	[Flags]
	public enum CreateFlags
	{
		FpuPreserve = 0x2,
		Multithreaded = 0x4,
		SoftwareVertexProcessing = 0x20,
		HardwareVertexProcessing = 0x40
	}

	/// <summary>D3DDECLMETHOD.</summary>
	public enum DeclarationMethod : byte
	{
		Default = 0
	}

	/// <summary>D3DDECLTYPE.</summary>
	public enum DeclarationType : byte
	{
		Float2 = 1,
		Float3 = 2,
		Color = 4,
		Unused = 17
	}

	/// <summary>D3DDECLUSAGE.</summary>
	public enum DeclarationUsage : byte
	{
		Position = 0,
		Normal = 3,
		TextureCoordinate = 5,
		Color = 10
	}

	/// <summary>D3DDEVCAPS_*.</summary>
	[Flags]
	public enum DeviceCaps
	{
		HWTransformAndLight = 0x10000
	}

	/// <summary>D3DDEVTYPE.</summary>
	public enum DeviceType
	{
		Hardware = 1
	}

	/// <summary>DT_* of DrawText.</summary>
	[Flags]
	public enum DrawTextFormat
	{
		NoClip = 0x100
	}

	/// <summary>D3DFILLMODE.</summary>
	public enum FillMode
	{
		Point = 1,
		Wireframe = 2,
		Solid = 3
	}

	/// <summary>D3DFORMAT.</summary>
	public enum Format
	{
		A8R8G8B8 = 21,
		X8R8G8B8 = 22,
		D16 = 80
	}

	/// <summary>D3DLIGHTTYPE.</summary>
	public enum LightType
	{
		Directional = 3
	}

	/// <summary>D3DLOCK_*.</summary>
	[Flags]
	public enum LockFlags
	{
		None = 0
	}

	/// <summary>D3DPOOL.</summary>
	public enum Pool
	{
		Default = 0,
		Managed = 1
	}

	/// <summary>D3DPRIMITIVETYPE; the program casts the ints 1 to 6 to it.</summary>
	public enum PrimitiveType
	{
		PointList = 1,
		LineList = 2,
		LineStrip = 3,
		TriangleList = 4,
		TriangleStrip = 5,
		TriangleFan = 6
	}

	/// <summary>D3DRENDERSTATETYPE.</summary>
	public enum RenderState
	{
		ZEnable = 7,
		FillMode = 8,
		ShadeMode = 9,
		SourceBlend = 19,
		DestinationBlend = 20,
		CullMode = 22,
		DitherEnable = 26,
		AlphaBlendEnable = 27,
		Clipping = 136,
		Lighting = 137,
		Ambient = 139,
		NormalizeNormals = 143,
		DiffuseMaterialSource = 145,
		ClipPlaneEnable = 152,
		SourceBlendAlpha = 207,
		DestinationBlendAlpha = 208
	}

	/// <summary>D3DSAMPLERSTATETYPE.</summary>
	public enum SamplerState
	{
		MagFilter = 5,
		MinFilter = 6,
		MipFilter = 7
	}

	/// <summary>D3DSHADEMODE.</summary>
	public enum ShadeMode
	{
		Flat = 1,
		Gouraud = 2
	}

	/// <summary>D3DXSPRITE_*.</summary>
	[Flags]
	public enum SpriteFlags
	{
		None = 0,
		AlphaBlend = 0x10
	}

	/// <summary>D3DSWAPEFFECT.</summary>
	public enum SwapEffect
	{
		Copy = 3
	}

	/// <summary>D3DTEXTUREFILTERTYPE.</summary>
	public enum TextureFilter
	{
		None = 0,
		Point = 1,
		Linear = 2,
		Anisotropic = 3,
		PyramidalQuad = 6,
		GaussianQuad = 7,
		ConvolutionMono = 8
	}

	/// <summary>D3DTRANSFORMSTATETYPE.</summary>
	public enum TransformState
	{
		View = 2,
		Projection = 3,
		World = 256
	}

	/// <summary>D3DUSAGE_*.</summary>
	[Flags]
	public enum Usage
	{
		None = 0,
		WriteOnly = 0x8
	}

	/// <summary>D3DFVF_*.</summary>
	[Flags]
	public enum VertexFormat
	{
		Position = 0x002,
		Normal = 0x010,
		Diffuse = 0x040
	}
}
