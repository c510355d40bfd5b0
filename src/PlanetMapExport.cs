/*
 * Builds a private planet map exporter on demand and draws it each frame from a Harmony postfix on
 * the game's exporter pass. PlanetMapHook keeps a callback that supplies the current PlanetMap.
 * After each ProcessExporter call, it records the early cloud pass, then renders the map only when
 * that callback returns a Ready map and a nearby body exists. PlanetMap becomes broken after its
 * first failure, so TryOpen will not build an exporter again. A render exception also closes the
 * exporter.
 */
using System;
using Brutal.ImGuiApi;
using Brutal.Numerics;
using Brutal.VulkanApi;
using HarmonyLib;
using KSA;
using KSA.Rendering.Planet;

namespace KSArmory;

// A planet map exporter of our own, built on first use.
internal sealed class PlanetMap : IDisposable
{
	private PlanetMapExporter? _exporter;
	private bool _broken;
	private bool _drew;

	public string Trouble { get; private set; } = "";

	public bool Ready => _exporter is { Enabled: true };

	public bool TryOpen()
	{
		if (_exporter is not null)
			return true;

		// Once set, _broken stays set for the life of this instance; Close does not clear it, so a
		// failed build is never retried.
		if (_broken)
			return false;

		try
		{
			var exporter = new PlanetMapExporter(Program.GetRenderer(), Program.GetPlanetRenderer(),
				PlanetMapExporter.ViewportResolution.Half);
			exporter.ToggleEnabled();

			// Enabled is checked after the toggle rather than assumed; if switching on fails, the
			// exporter is disposed and the map is marked broken.
			if (!exporter.Enabled)
			{
				exporter.Dispose();
				Fail("KSA's map exporter would not switch on");
				return false;
			}

			_exporter = exporter;
			Trouble = "";
			Log.Info("planet map: own exporter built");
			return true;
		}
		catch (Exception ex)
		{
			Fail(ex.Message);
			return false;
		}
	}

	// The slice of the planet the picture covers.
	public void SetCrop(float2 min, float2 max)
	{
		if (_exporter is null)
			return;

		_exporter.SetViewportMin(min);
		_exporter.SetViewportMax(max);
	}

	public void SetLit(bool lit) => _exporter?.SetMapLightingEnabled(lit);

	public void Render(CommandBuffer commandBuffer, Celestial body, IViewport viewport, int frameIndex)
	{
		// This does nothing once the exporter is closed or disabled, so after the Close in the
		// catch below, later frames draw nothing.
		if (_exporter is not { Enabled: true } exporter)
			return;

		try
		{
			// The planet render's own texture matrix, for the viewport's camera.
			var camera = viewport.GetCamera();
			var planets = Program.GetPlanetRenderer();
			var data = new PlanetViewportData.PushConstData
			{
				MeshMatrix = float4x4.Identity,
				TextureMatrix = planets.GetRenderTextureMatrix(camera),
			};

			exporter.OnFrame(body, data);

			exporter.Render(commandBuffer, body, viewport, frameIndex);
		}
		catch (Exception ex)
		{
			// Fail runs before Close, which leaves _broken set, so a later TryOpen returns false
			// instead of building a fresh exporter.
			Fail(ex.Message);
			// Drop it too: a map KSA's pass crashes on is not one to keep drawing.
			Close();
		}
	}

	// Nothing to draw until the exporter has a texture.
	public bool TryTexture(out ImTextureRef texture)
	{
		texture = default;

		if (_exporter is not { Enabled: true } exporter)
			return false;

		if (exporter.PlanetMapImGuiIds is not { Length: > 0 } ids)
			return false;

		// Only the first layer's id is shown, even when there are several. Close resets _drew, so
		// the log line below fires once for each opened exporter.
		texture = ids[0];

		if (!_drew)
		{
			_drew = true;
			Log.Info($"planet map: drawing our own picture ({ids.Length} layer(s))");
		}

		return true;
	}

	public void Close()
	{
		if (_exporter is not { } exporter)
			return;

		// The field is cleared before Dispose, so the map ends up closed and not Ready even when
		// Dispose throws.
		_exporter = null;
		_drew = false;

		try
		{
			exporter.Dispose();
		}
		catch (Exception ex)
		{
			Log.Warn($"planet map: the exporter would not dispose ({ex.Message})");
		}
	}

	public void Dispose() => Close();

	private void Fail(string why)
	{
		_broken = true;
		Trouble = why;
		Log.Warn($"planet map: no picture of our own ({why})");
	}
}

// Draws our own planet map right after KSA's PlanetRenderer.ProcessExporter, through a
// Harmony postfix.
internal static class PlanetMapHook
{
	private const string HarmonyId = "com.sydabex.ksarmory.planetmap";

	private static Harmony? _harmony;

	private static Func<PlanetMap?>? _map;

	public static bool Installed { get; private set; }

	public static string Trouble { get; private set; } = "";

	public static void Install(Func<PlanetMap?> map)
	{
		// The callback is replaced even when the hook is already installed, so a second Install
		// only swaps the map source.
		_map = map;

		if (Installed)
			return;

		try
		{
			var process = AccessTools.Method(typeof(PlanetRenderer), nameof(PlanetRenderer.ProcessExporter),
				[typeof(CommandBuffer), typeof(Celestial), typeof(IViewport), typeof(int)]);
			if (process is null)
			{
				Trouble = "KSA has no PlanetRenderer.ProcessExporter to render alongside";
				Log.Warn($"no planet map of our own: {Trouble}");
				return;
			}

			var after = typeof(PlanetMapHook).GetMethod(nameof(AfterProcessExporter),
				System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)!;

			_harmony = new Harmony(HarmonyId);
			_harmony.Patch(process, postfix: new HarmonyMethod(after));
			Installed = true;
			Trouble = "";
			Log.Info("own planet map renders with KSA's, via PlanetRenderer.ProcessExporter");
		}
		catch (Exception ex)
		{
			Trouble = ex.Message;
			Log.Warn($"could not hook the planet map render; there will be no map of our own ({ex.Message})");
		}
	}

	public static void Remove()
	{
		_map = null;

		try
		{
			// Passing the id removes only the patches made under it.
			_harmony?.UnpatchAll(HarmonyId);
		}
		catch (Exception ex)
		{
			Log.Warn($"could not remove the planet map hook: {ex.Message}");
		}

		_harmony = null;
		Installed = false;
	}

	private static void AfterProcessExporter(CommandBuffer commandBuffer, Celestial? nearbyCelestial,
		IViewport viewport, int frameIndex)
	{
		// Clouds are recorded on every call, before the map checks, so they still draw when no map
		// is ready or no body is near.
		CloudPass.RecordEarly(commandBuffer, viewport, frameIndex);

		var map = _map?.Invoke();
		if (map is null || !map.Ready)
			return;

		if (nearbyCelestial is null)
			return;

		map.Render(commandBuffer, nearbyCelestial, viewport, frameIndex);
	}

	// Kept so the call is one the compiler and a reader can both follow to KSA's own.
	private static void PinTheSignature(PlanetRenderer planets, CommandBuffer commandBuffer,
		Celestial body, IViewport viewport, int frameIndex)
		=> planets.ProcessExporter(commandBuffer, body, viewport, frameIndex);
}
