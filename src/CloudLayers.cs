using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Brutal.Numerics;
using Brutal.KtxApi;
using Brutal.KtxApi.Abstractions;
using KSA;

namespace KSArmory;

/// <summary>
/// The atmosphere's cloud shells, as ray targets.
/// <para>
/// Every cloud shell is tried by name. A map that will not load, or is not a
/// BC4 cubemap, stops nothing and says so.
/// </para>
/// </summary>
static class CloudLayers
{
	/// <summary>The cubemap level read below the top one.</summary>
	const uint MipBelowTop = 1;

	/// <summary>
	/// Each body's cloud shells, built on first use and kept by reference.
	/// </summary>
	static readonly Dictionary<Celestial, Layer[]> _bodies
		= new(ReferenceEqualityComparer.Instance);

	/// <summary>
	/// The body's cloud reference, its shell radii above mean radius, and the
	/// coverage map that fills in behind it.
	/// </summary>
	sealed class Layer(CloudLayerReference reference, double bottomRadius, double topRadius)
	{
		public readonly CloudLayerReference Reference = reference;
		public readonly double BottomRadius = bottomRadius;
		public readonly double TopRadius = topRadius;
		/// <summary>Null until it decodes; until then the layer does not stop a ray.</summary>
		public volatile CoverageCube Coverage;
	}

	/// <summary>
	/// The body's clouds and a ray's entry into them. A body without an
	/// atmosphere, no clouds, clouds switched off, or no layer with a decoded
	/// coverage map is a miss.
	/// </summary>
	public static bool TryEntry(Celestial body, double3 originEcl, double3 directionEcl,
		double reach, out double distance)
	{
		distance = double.PositiveInfinity;
		if (body is not AtmosphericBody atmosphere || !atmosphere.RenderClouds
			|| !GameSettings.ShowClouds()) return false;
		var layers = LayersOf(atmosphere);
		if (layers.Length == 0) return false;

		// Into the planet's rotating frame the coverage maps live in.
		var cce2Ccf = body.GetCce2Ccf();
		// The origin is made relative to the body before turning, since the coverage frame is
		// centred on it.
		double3 origin = Double3Ex.Transform(
			originEcl - atmosphere.GetPositionEcl(),
			cce2Ccf);
		double3 direction = Double3Ex.Transform(directionEcl, cce2Ccf);

		double elapsed = Universe.GetElapsedSeconds();
		// One shared buffer, grown and never shrunk, so a ray allocates nothing once the largest
		// body has been seen; only the first count entries belong to this call.
		if (_read.Length < layers.Length) _read = new CloudLayer[layers.Length];
		var usable = _read;
		int count = 0;
		// A layer whose map has not decoded yet is passed over, so beams go through it until its
		// load lands.
		foreach (var layer in layers) if (layer.Coverage is { } coverage)
		{
			// The turn so far is angular rate times time: a RotationSpeed of 10 over a 1000 m
			// radius for 50 s turns 0.5 radians.
			double3 turned = (double3)layer.Reference.RotationSpeed
				/ layer.BottomRadius * elapsed;
			usable[count++] = new CloudLayer(layer.BottomRadius, layer.TopRadius,
				doubleQuat.CreateFromYawPitchRoll(turned.X, turned.Y, turned.Z),
				coverage);
		}
		return count > 0
			&& CloudCover.TryEntry(origin, direction, reach, usable.AsSpan(0, count),
				out distance);
	}

	static CloudLayer[] _read = Array.Empty<CloudLayer>();

	/// <summary>
	/// The shells' decoded maps, for the status window: per layer with a map in,
	/// one string per row from the top, one digit per column, <c>0</c> clear to
	/// <c>9</c> overcast. <paramref name="halfMetres"/> is the grid's half-span;
	/// the grid centres on <paramref name="upCcf"/> and runs <paramref name="cells"/>
	/// across, each cell straight from the cube's own <see cref="CoverageCube.Sample"/>
	/// so what prints is what a beam hits. Empty when the body has no atmosphere,
	/// <paramref name="cells"/> is below one, or no coverage map is in yet.
	/// </summary>
	public static List<string[]> CoverageAround(Celestial body, double3 upCcf,
		double halfMetres, int cells)
	{
		var rows = new List<string[]>();
		if (body is not AtmosphericBody atmosphere || cells < 1) return rows;

		var up = Vec.Unit(upCcf);
		// The side axis is the cross with +Z; an up that lies along Z gives no defined axis.
		var axis = Vec.Unit(Vec.Cross(new double3(0, 0, 1), up));
		var toward = Vec.Cross(up, axis);
		double elapsed = Universe.GetElapsedSeconds();
		foreach (var layer in LayersOf(atmosphere)) if (layer.Coverage is { } coverage)
		{
			// The pose the layer's coverage has turned to by now.
			double3 turned = (double3)layer.Reference.RotationSpeed
				/ layer.BottomRadius * elapsed;
			var pose = doubleQuat.CreateFromYawPitchRoll(turned.X, turned.Y, turned.Z);
			var grid = new string[cells];
			for (int row = 0; row < cells; row++)
			{
				var chars = new char[cells];
				// Row 0 is the far +toward edge and the last row the near edge; Math.Max keeps a
				// one-cell grid from dividing by zero and puts that cell at +halfMetres.
				double tert = halfMetres * (1 - 2.0 * row / Math.Max(cells - 1, 1));
				for (int column = 0; column < cells; column++)
				{
					double sec =
						halfMetres * (2.0 * column / Math.Max(cells - 1, 1) - 1);
					double3 ray = up * layer.BottomRadius + axis * sec + toward * tert;
					// Coverage times ten, floored and clamped, so 0.37 prints 3 and a full 1.0
					// prints 9, not 10.
					int cell = (int)Math.Clamp(
						Math.Floor(coverage.Sample(pose * ray) * 10),
						0, 9);
					chars[column] = (char)('0' + cell);
				}
				grid[row] = new string(chars);
			}
			rows.Add(grid);
		}
		return rows;
	}

	/// <summary>
	/// A body's cloud shells, a coverage map loading for each against its name.
	/// <see cref="TryEntry"/> skips a layer until its map has decoded.
	/// </summary>
	static Layer[] LayersOf(AtmosphericBody body)
	{
		// Layers are built once per body; a later failure to load leaves that body's layer without
		// coverage for good.
		if (_bodies.TryGetValue(body, out var layers)) return layers;

		var built = new List<Layer>();
		var traits = BodyCatalogue.For(body.Id);
		foreach (var reference in body.BodyTemplate.CloudsReference?.Layers
			?? new List<CloudLayerReference>())
		{
			// A thin cloud layer is left out; a beam passes through it.
			if (traits.IsThinCloud(reference.Key))
			{
				Log.Info($"clouds: {body.Id} {reference.Key} is thin cloud; a beam passes through it");
				continue;
			}

			double bottom = body.MeanRadius + reference.BottomAltitude;
			double top = body.MeanRadius + reference.TopAltitude;
			// A non-finite bottom or a shell with no thickness is dropped without a log line.
			if (!double.IsFinite(bottom) || top <= bottom) continue;

			var layer = new Layer(reference, bottom, top);
			built.Add(layer);

			var path = reference.VolumetricCloud.Texture?.Value?.ModPath;
			var name = $"{body.Id} {reference.Key}";
			if (string.IsNullOrEmpty(path))
			{
				Log.Info($"clouds: {name} names no coverage map; it will not stop a beam");
				continue;
			}
			// Loading runs in the background; the layer is already listed and starts stopping
			// beams when Coverage is set.
			_ = Task.Run(() => Load(layer, System.IO.Path.GetFullPath(path), name));
		}

		var result = built.ToArray();
		_bodies[body] = result;
		return result;
	}

	/// <summary>
	/// Reads level 1 of <paramref name="path"/>'s BC4 cubemap, or its only level
	/// if it has just one, into the layer's coverage. Any failure is logged and
	/// leaves the layer without coverage.
	/// </summary>
	static void Load(Layer layer, string path, string name)
	{
		try
		{
			// Destroy in the finally runs only once creation succeeded; a failed load returns
			// before it.
			KtxTexture2Handle handle = default;
			var error = KtxTexture2.CreateFromNamedFile(
				Encoding.UTF8.GetBytes(path + "\0"),
				KtxTextureCreateFlagBits.LoadImageDataBit,
				ref handle);
			if (error != KtxErrorCode.Success)
			{
				Log.Warn($"clouds: {name}'s coverage map {path} would not load ({error}); it will not stop a beam");
				return;
			}
			try
			{
				var format = KtxTexture2.GetVkFormat(handle);
				if (format != VkFormat.BC4_UNormBlock || handle.NumFaces != 6)
				{
					Log.Info($"clouds: {name}'s coverage map is {format} with "
						+ $"{handle.NumFaces} face(s), not a BC4 cubemap; it will not stop a beam");
					return;
				}

				// Level 1 when there is more than one level, else level 0; a single-level map
				// reads its only level rather than a missing one.
				uint level = Math.Min(MipBelowTop, handle.NumLevels - 1);
				// Each level halves the face width: a 2048 base at level 1 gives 1024 a face.
				int size = (int)handle.BaseWidth >>> (int)level;

				// Not one span stored across the six calls: the next
				// GetImageData retires what the span points at.
				var faces = new byte[6][];
				Span<byte> bytes = default;
				for (uint face = 0; face < 6; face++)
				{
					error = handle.GetImageData(level, 0, face, ref bytes);
					if (error != KtxErrorCode.Success)
					{
						Log.Warn($"clouds: {name}'s coverage face {face} would not read ({error})");
						return;
					}
					faces[(int)face] = bytes.ToArray();
				}
				// Coverage is volatile, so the background load publishes the finished cube to the
				// game thread in one write.
				layer.Coverage = CoverageCube.FromBc4(faces, size);
				Log.Info(layer.Coverage is null
					? $"clouds: {name}'s coverage map did not decode; it will not stop a beam"
					: $"clouds: {name}'s coverage map is in, {size} a face; it stops beams");
			}
			finally { KtxTexture2.Destroy(handle); }
		}
		catch (Exception e)
		{
			Log.Warn($"clouds: {name}'s coverage map failed to load: {e.Message}; it will not stop a beam");
		}
	}
}
