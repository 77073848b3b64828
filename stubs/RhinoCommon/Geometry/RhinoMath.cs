// Stand-in for Rhino's API (RhinoCommon), the host program's math helpers: not Rhino.
using System;

namespace Rhino
{
  public static class RhinoMath
  {
    public const double ZeroTolerance = 2.3283064365386963e-10;
    internal const double UnsetValue = -1.23432101234321e+308;
    internal static bool IsValidDouble(double x) { return x != UnsetValue && !double.IsNaN(x) && !double.IsInfinity(x); }
    public static double ToRadians(double degrees) { return degrees * Math.PI / 180.0; }

    /// <summary>Factor that turns a length in units 'from' into units 'to'.</summary>
    public static double UnitScale(UnitSystem from, UnitSystem to)
    {
      double a = MetersPerUnit(from), b = MetersPerUnit(to);
      return a > 0 && b > 0 ? a / b : 1.0;
    }

    static double MetersPerUnit(UnitSystem u)
    {
      switch (u)
      {
        case UnitSystem.Angstroms: return 1e-10;
        case UnitSystem.Nanometers: return 1e-9;
        case UnitSystem.Microns: return 1e-6;
        case UnitSystem.Millimeters: return 1e-3;
        case UnitSystem.Centimeters: return 1e-2;
        case UnitSystem.Decimeters: return 1e-1;
        case UnitSystem.Meters: return 1;
        case UnitSystem.Dekameters: return 1e1;
        case UnitSystem.Hectometers: return 1e2;
        case UnitSystem.Kilometers: return 1e3;
        case UnitSystem.Megameters: return 1e6;
        case UnitSystem.Gigameters: return 1e9;
        case UnitSystem.Microinches: return 2.54e-8;
        case UnitSystem.Mils: return 2.54e-5;
        case UnitSystem.Inches: return 0.0254;
        case UnitSystem.Feet: return 0.3048;
        case UnitSystem.Yards: return 0.9144;
        case UnitSystem.Miles: return 1609.344;
        case UnitSystem.PrinterPoints: return 0.0254 / 72;
        case UnitSystem.PrinterPicas: return 0.0254 / 6;
        case UnitSystem.NauticalMiles: return 1852;
        case UnitSystem.AstronomicalUnits: return 1.495978707e11;
        case UnitSystem.LightYears: return 9.4607304725808e15;
        case UnitSystem.Parsecs: return 3.08567758149137e16;
        default: return 0;
      }
    }
  }
}
