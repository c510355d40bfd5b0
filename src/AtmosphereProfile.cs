namespace KSArmory;

/// <summary>A planet's air as levels, one per altitude table row: temperature, pressure and
/// density. Between levels temperature is linear in geopotential and pressure follows the
/// hydrostatic law. A gradient of exactly zero falls back to an exponential in height, so an
/// isothermal layer cannot produce an undefined power.</summary>
internal sealed class AtmosphereProfile
{
    private readonly double _radius, _surfaceGravity, _gasConstant;
    private readonly double[] _geopotential, _kelvin, _pascals, _lapse;
    private readonly double _lapseBelowSeaLevel;

    /// <param name="altitudes">Altitudes above the surface in metres, strictly increasing,
    /// the first at or above sea level.</param>
    /// <param name="kelvin">Temperature at each altitude.</param>
    public AtmosphereProfile(
        double radiusMetres,
        double surfaceGravity,
        double specificGasConstant,
        double seaLevelPascals,
        IReadOnlyList<double> altitudes,
        IReadOnlyList<double> kelvin)
    {
        int count = altitudes.Count;
        // The constructor rejects an empty table or a length mismatch; altitudes are not checked
        // for order, and a repeated altitude divides by zero in the gradient.
        if (count == 0 || kelvin.Count != count)
            throw new ArgumentException("an atmosphere needs one temperature per point");

        _radius = radiusMetres; _surfaceGravity = surfaceGravity; _gasConstant = specificGasConstant;

        _geopotential = new double[count];
        _kelvin = kelvin.ToArray();
        _pascals = new double[count];
        _lapse = new double[count];

        // Geopotential height: geometric height corrected for gravity falling off with distance
        // from the centre.
        for (int i = 0; i < count; i++)
            _geopotential[i] = Geopotential(altitudes[i]);

        // The last entry of _lapse stays 0, so above the top point the air is isothermal at the
        // top temperature. With one point the first gradient is also 0.
        for (int i = 0; i < count - 1; i++)
            _lapse[i] = (_kelvin[i + 1] - _kelvin[i]) / (_geopotential[i + 1] - _geopotential[i]);

        // Below the first point the first layer's gradient carries on downward, unless it warms
        // with height, in which case the temperature is held.
        _lapseBelowSeaLevel = Math.Min(_lapse[0], 0.0);
        // Each level's pressure is integrated from the level below, so the levels must be filled
        // in order from the first.
        _pascals[0] = seaLevelPascals;
        for (int i = 1; i < count; i++)
            _pascals[i] = LayerPressure(i - 1, _lapse[i - 1], _geopotential[i] - _geopotential[i - 1], out _);
    }

    /// <summary>Temperature at the first table point.</summary>
    public double SurfaceKelvin => _kelvin[0];
    public double SpecificGasConstant => _gasConstant;

    /// <summary>Pressure, temperature and density at an altitude above the surface. Above the
    /// table the air is held at the top temperature; below it the first layer's gradient is
    /// continued as described in the constructor.</summary>
    public (double Pascals, double Kelvin, double DensityKgPerCubicMetre) At(double altitude)
    {
        double h = Geopotential(altitude);

        int layer;
        double lapse;
        if (h < _geopotential[0])
        {
            layer = 0; lapse = _lapseBelowSeaLevel;
        }
        else
        {
            int i = Array.BinarySearch(_geopotential, h);
            // An exact match lands on its own level; otherwise the complement gives the insertion
            // point and one less is the level below h. h is at least the first geopotential here,
            // so this is never negative.
            layer = i >= 0 ? i : ~i - 1;
            lapse = _lapse[layer];
        }

        double pascals = LayerPressure(layer, lapse, h - _geopotential[layer], out double kelvin);
        return (pascals, kelvin, pascals / (_gasConstant * kelvin));
    }

    /// <summary>
    /// Example: with a radius of 600000 m, 60000 m maps to 600000*60000/660000, about 54545 m.
    /// </summary>
    private double Geopotential(double altitude) => _radius * altitude / (_radius + altitude);

    /// <summary>The pressure at the height (geopotential) above a level, on the temperature
    /// gradient of its layer.</summary>
    private double LayerPressure(int layer, double lapse, double above, out double kelvin)
    {
        double baseKelvin = _kelvin[layer];
        kelvin = baseKelvin + lapse * above;

        double scale = _surfaceGravity / _gasConstant;
        // The exponent is g/(R*L) with a minus sign: a cooling layer (negative L) gives a positive
        // power of a ratio below one, so pressure falls with height.
        return lapse != 0
            ? _pascals[layer] * Math.Pow(kelvin / baseKelvin, -scale / lapse)
            : _pascals[layer] * Math.Exp(-scale * above / baseKelvin);   // isothermal layer
    }
}
