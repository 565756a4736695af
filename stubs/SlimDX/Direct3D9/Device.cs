// Stand-in for a Direct3D 9 device (SlimDX.Direct3D9.Device, DeviceEx, Direct3D, Direct3DEx and
// their parameter and capability classes): holds what is set, returns it when read back, draws
// nothing. Every call succeeds. Only the members the program calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SlimDX.Direct3D9
{
	public class Direct3D : ComObject
	{
		private readonly AdapterCollection adapters = new AdapterCollection();

		/// <summary>The one adapter of the stand-in, number 0.</summary>
		public AdapterCollection Adapters
		{
			get { return adapters; }
		}

		public bool CheckDeviceType(int adapter, DeviceType deviceType, Format adapterFormat, Format backBufferFormat, bool windowed, out Result result)
		{
			result = Result.Ok;
			return true;
		}

		public bool CheckDepthStencilMatch(int adapter, DeviceType deviceType, Format adapterFormat, Format renderTargetFormat, Format depthStencilFormat, out Result result)
		{
			result = Result.Ok;
			return true;
		}

		/// <summary>The stand-in reports hardware transform and lighting.</summary>
		public Capabilities GetDeviceCaps(int adapter, DeviceType deviceType)
		{
			return new Capabilities(DeviceCaps.HWTransformAndLight);
		}
	}

	public class Direct3DEx : Direct3D
	{
	}

	public class AdapterCollection : ReadOnlyCollection<AdapterInformation>
	{
		internal AdapterCollection()
			: base(new List<AdapterInformation> { new AdapterInformation() })
		{
		}
	}

	public class AdapterInformation
	{
		private readonly AdapterDetails details = new AdapterDetails();

		public AdapterDetails Details
		{
			get { return details; }
		}
	}

	public class AdapterDetails
	{
		public string Description
		{
			get { return "Direct3D 9 stand-in (draws nothing)"; }
		}

		public Version DriverVersion
		{
			get { return new Version(0, 0, 0, 0); }
		}
	}

	public class Capabilities
	{
		internal Capabilities(DeviceCaps deviceCaps)
		{
			DeviceCaps = deviceCaps;
		}

		public DeviceCaps DeviceCaps { get; private set; }
	}

	public class PresentParameters
	{
		public SwapEffect SwapEffect { get; set; }
		public IntPtr DeviceWindowHandle { get; set; }
		public bool Windowed { get; set; }
		public int BackBufferWidth { get; set; }
		public int BackBufferHeight { get; set; }
		public Format BackBufferFormat { get; set; }
		public Format AutoDepthStencilFormat { get; set; }
	}

	public class Device : ComObject
	{
		private readonly Dictionary<RenderState, int> renderStates = new Dictionary<RenderState, int>();
		private readonly Dictionary<long, int> samplerStates = new Dictionary<long, int>();
		private readonly Dictionary<TransformState, Matrix> transforms = new Dictionary<TransformState, Matrix>();
		private readonly Dictionary<int, Light> lights = new Dictionary<int, Light>();
		private readonly Dictionary<int, bool> enabledLights = new Dictionary<int, bool>();
		private readonly Dictionary<int, Plane> clipPlanes = new Dictionary<int, Plane>();
		private readonly Dictionary<int, BaseTexture> textures = new Dictionary<int, BaseTexture>();
		private readonly Dictionary<int, VertexBuffer> streamSources = new Dictionary<int, VertexBuffer>();
		private readonly Surface backBuffer = new Surface();

		public Device(Direct3D direct3D, int adapter, DeviceType deviceType, IntPtr controlHandle, CreateFlags createFlags, PresentParameters presentParameters)
		{
			PresentParameters = presentParameters;
		}

		internal PresentParameters PresentParameters { get; private set; }

		public IndexBuffer Indices { get; set; }

		public VertexDeclaration VertexDeclaration { get; set; }

		public Material Material { get; set; }

		public Result Reset(PresentParameters presentParameters)
		{
			PresentParameters = presentParameters;
			return Result.Ok;
		}

		/// <summary>The stand-in's device is never lost.</summary>
		public Result TestCooperativeLevel()
		{
			return Result.Ok;
		}

		public Result Clear(ClearFlags clearFlags, Color4 color, float zdepth, int stencil)
		{
			return Result.Ok;
		}

		public Result BeginScene()
		{
			return Result.Ok;
		}

		public Result EndScene()
		{
			return Result.Ok;
		}

		public Result Present()
		{
			return Result.Ok;
		}

		public Surface GetBackBuffer(int swapChain, int backBuffer)
		{
			return this.backBuffer;
		}

		public Result DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount)
		{
			return Result.Ok;
		}

		public Result DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertexIndex, int minimumVertexIndex, int numberOfVertices, int startIndex, int primitiveCount)
		{
			return Result.Ok;
		}

		public Result SetStreamSource(int stream, VertexBuffer streamData, int offsetInBytes, int stride)
		{
			streamSources[stream] = streamData;
			return Result.Ok;
		}

		public Result SetTexture(int sampler, BaseTexture texture)
		{
			textures[sampler] = texture;
			return Result.Ok;
		}

		/// <summary>A render state never set reads back as Direct3D 9's default for it.</summary>
		public int GetRenderState(RenderState state)
		{
			int value;
			if (renderStates.TryGetValue(state, out value))
			{
				return value;
			}
			switch (state)
			{
				case RenderState.ZEnable:
				case RenderState.Clipping:
				case RenderState.Lighting:
					return 1;
				case RenderState.FillMode:
					return (int)FillMode.Solid;
				case RenderState.ShadeMode:
					return (int)ShadeMode.Gouraud;
				case RenderState.CullMode:
					return (int)Cull.Counterclockwise;
				case RenderState.SourceBlend:
				case RenderState.SourceBlendAlpha:
					return (int)Blend.One;
				case RenderState.DestinationBlend:
				case RenderState.DestinationBlendAlpha:
					return (int)Blend.Zero;
				case RenderState.DiffuseMaterialSource:
					return (int)ColorSource.Color1;
				default:
					return 0;
			}
		}

		public Result SetRenderState(RenderState state, int value)
		{
			renderStates[state] = value;
			return Result.Ok;
		}

		public Result SetRenderState(RenderState state, bool value)
		{
			return SetRenderState(state, value ? 1 : 0);
		}

		/// <summary>For the enum values (Cull, FillMode, ShadeMode, Blend, ...).</summary>
		public Result SetRenderState<T>(RenderState state, T value) where T : struct, IConvertible
		{
			return SetRenderState(state, value.ToInt32(null));
		}

		/// <summary>A sampler state never set reads back as Direct3D 9's default (Point for Mag and Min, None for Mip).</summary>
		public int GetSamplerState(int sampler, SamplerState state)
		{
			int value;
			if (samplerStates.TryGetValue(((long)sampler << 32) | (uint)state, out value))
			{
				return value;
			}
			return state == SamplerState.MipFilter ? (int)TextureFilter.None : (int)TextureFilter.Point;
		}

		public Result SetSamplerState(int sampler, SamplerState state, TextureFilter value)
		{
			samplerStates[((long)sampler << 32) | (uint)state] = (int)value;
			return Result.Ok;
		}

		/// <summary>A transform never set reads back as the identity.</summary>
		public Matrix GetTransform(TransformState state)
		{
			Matrix value;
			if (transforms.TryGetValue(state, out value))
			{
				return value;
			}
			return Matrix.Identity;
		}

		public Result SetTransform(TransformState state, Matrix value)
		{
			transforms[state] = value;
			return Result.Ok;
		}

		public Result SetLight(int index, Light light)
		{
			lights[index] = light;
			return Result.Ok;
		}

		public Result EnableLight(int index, bool enable)
		{
			enabledLights[index] = enable;
			return Result.Ok;
		}

		public Result SetClipPlane(int index, Plane plane)
		{
			clipPlanes[index] = plane;
			return Result.Ok;
		}
	}

	public class DeviceEx : Device
	{
		public DeviceEx(Direct3DEx direct3D, int adapter, DeviceType deviceType, IntPtr controlHandle, CreateFlags createFlags, PresentParameters presentParameters)
			: base(direct3D, adapter, deviceType, controlHandle, createFlags, presentParameters)
		{
		}
	}

	public class Direct3D9Exception : SlimDXException
	{
		public Direct3D9Exception(string message)
			: base(message)
		{
		}
	}

	public class Direct3DX9NotFoundException : SlimDXException
	{
		public Direct3DX9NotFoundException(string message)
			: base(message)
		{
		}
	}
}
