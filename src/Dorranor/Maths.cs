/*
 * Produces random 64-bit integers from eight bytes drawn from a Random, and gives small
 * complex-number helpers: squared modulus, a closeness test, and powers computed in polar form.
 */
using System;
using System.Numerics;

namespace Dorranor
{
	public class Maths
	{
		public static ulong NextUInt64(Random random)
		{
			Byte[] buffer = new Byte[8];

			random.NextBytes(buffer);

			return BitConverter.ToUInt64(buffer, 0);
		}

		public static long NextInt64(Random random)
		{
			Byte[] buffer = new Byte[8];

			random.NextBytes(buffer);

			return BitConverter.ToInt64(buffer, 0);
		}

		/// <summary>
		/// Saves calling Math.Sqr, and it runs faster
		/// </summary>
		public static double ModulusSquared(Complex complex)
		{
			return (complex.Real * complex.Real) + (complex.Imaginary * complex.Imaginary);
		}

		/// <summary>
		/// Adds the real and imaginary differences as absolute values and compares the sum with
		/// 0.001, so x = (1, 1) and y = (1.0006, 1.0006) give a sum of 0.0012 and are not close.
		/// </summary>
		public static bool IsCloseTo(Complex x, Complex y)
		{
			double diff = Math.Abs(y.Real - x.Real) +
				Math.Abs(y.Imaginary - x.Imaginary);

			return diff < 0.001;
		}

		public static Complex Pow(Complex complex, double exponent)
		{
			double a = complex.Real;
			double b = complex.Imaginary;

			// (a² + b²)^(e/2) equals |z|^e, so no square root is needed; for z = i and e = 2 the
			// radius is 1 and the angle is π, which gives roughly (-1, 0).
			double rad = Math.Pow(a * a + b * b, exponent * 0.5);
			double ang = Math.Atan2(b, a) * exponent;

			double x = rad * Math.Cos(ang);
			double y = rad * Math.Sin(ang);

			return new Complex(x, y);
		}

		public static Complex Power(Complex a, Complex b)
		{
			double r = Math.Sqrt(a.Real * a.Real + a.Imaginary * a.Imaginary);
			double t = Math.Atan2(a.Imaginary, a.Real);

			// For a = r·e^(it) and b = c + di, the magnitude is r^c · e^(-d·t) and the angle is
			// c·t + d·ln r; for a = i and b = i this gives e^(-π/2) ≈ 0.208 at angle 0.
			double x = Math.Pow(r, b.Real) * Math.Pow(Math.E, -b.Imaginary * t);
			double y = b.Real * t + b.Imaginary * Math.Log(r);

			return new Complex(x * Math.Cos(y), x * Math.Sin(y));
		}
	}
}
