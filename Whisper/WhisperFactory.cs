using System;
using System.Numerics;
using System.Runtime.InteropServices;
using Whisper.Licensing;

namespace Whisper
{
	/// <summary>
	/// Entry point to the native library. The factory object is created on first use and kept for
	/// the lifetime of the process.
	/// </summary>
	public static class WhisperFactory
	{
		/// <summary>
		/// Native signature: <c>HRESULT createWhisperFactory( iWhisperFactory** pp )</c>; a failed
		/// HRESULT is thrown as an exception.
		/// </summary>
		[DllImport("Whisper.amd64.dll", PreserveSig = false)]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(WhisperFactoryMarshal))]
		static extern iWhisperFactory createWhisperFactory();

		static readonly object s_syncRoot = new object();
		static iWhisperFactory? s_factory;

		static iWhisperFactory factory()
		{
			lock(s_syncRoot)
				return s_factory ??= createWhisperFactory();
		}

		/// <summary>
		/// Throws when the licence check fails; StartupUtils.licenseException recognises that
		/// exception.
		/// </summary>
		public static LicenseType startup() => factory().checkLicense();

		sealed class GraphicAdapters : iGraphicAdaptersSink
		{
			public string[] names = Array.Empty<string>();

			void iGraphicAdaptersSink.resize(int count) => names = new string[count];
			void iGraphicAdaptersSink.setItem(int idx, string name) => names[idx] = name;
		}

		/// <summary>
		/// Names of the GPUs in the order the native library lists them; names may repeat.
		/// </summary>
		public static string[] listGraphicAdapters()
		{
			var sink = new GraphicAdapters();
			factory().listGraphicAdapters(sink);
			return sink.names;
		}

		public static iWhisperTranscribe loadModel(in WhisperOptions options)
		{
			var res = factory().loadModel(in options);
			// Keeps the progress callback alive until the native call, which calls it through a
			// function pointer, has returned.
			GC.KeepAlive(options.loadProgressCallback);
			return res;
		}

		/// <summary>
		/// Hue, saturation and value of a 0xRRGGBB colour, each in [ 0 .. 1 ]; the hue is a fraction
		/// of the full circle, 0 for greys.
		/// </summary>
		public static Vector3 hsvFromRgb(uint rgb)
		{
			float r = ((rgb >> 16) & 0xFF) / 255.0f;
			float g = ((rgb >> 8) & 0xFF) / 255.0f;
			float b = (rgb & 0xFF) / 255.0f;
			float max = MathF.Max(r, MathF.Max(g, b));
			float min = MathF.Min(r, MathF.Min(g, b));
			float delta = max - min;

			float h;
			if(delta <= 0)
				h = 0;
			else if(max == r)
				h = (g - b) / delta;
			else if(max == g)
				h = (b - r) / delta + 2;
			else
				h = (r - g) / delta + 4;
			h /= 6;
			if(h < 0)
				h += 1;

			float s = max > 0 ? delta / max : 0;
			return new Vector3(h, s, max);
		}

		/// <summary>
		/// t = 0 gives a, t = 1 gives b; the hue moves the shorter way around the circle.
		/// </summary>
		public static Vector3 hsvInterpolate(Vector3 a, Vector3 b, float t)
		{
			float dh = b.X - a.X;
			if(dh > 0.5f)
				dh -= 1;
			else if(dh < -0.5f)
				dh += 1;
			float h = a.X + dh * t;
			h -= MathF.Floor(h);
			var sv = Vector2.Lerp(new Vector2(a.Y, a.Z), new Vector2(b.Y, b.Z), t);
			return new Vector3(h, sv.X, sv.Y);
		}

		/// <summary>
		/// The 0xRRGGBB colour of hue, saturation and value.
		/// </summary>
		public static uint rgbFromHsv(Vector3 hsv)
		{
			float h = (hsv.X - MathF.Floor(hsv.X)) * 6;
			float s = hsv.Y;
			float v = hsv.Z;
			int sector = (int)h;
			float f = h - sector;
			float p = v * (1 - s);
			float q = v * (1 - s * f);
			float t = v * (1 - s * (1 - f));

			(float r, float g, float b) = sector switch
			{
				0 => (v, t, p),
				1 => (q, v, p),
				2 => (p, v, t),
				3 => (p, q, v),
				4 => (t, p, v),
				_ => (v, p, q),
			};
			static uint channel(float c) => (uint)MathF.Round(c * 255);
			return (channel(r) << 16) | (channel(g) << 8) | channel(b);
		}
	}
}
