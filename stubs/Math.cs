// Stand-in for Unity's maths (UnityEngine): Vector2, Vector3, Quaternion (System.Numerics does the
// rotations, in Unity's Euler order: z, then x, then y), Mathf, Random and Color.
using System;
using N = System.Numerics;

namespace UnityEngine;

public struct Vector3
{
	public float x, y, z;
	public static readonly Vector3 zero = new Vector3(0, 0, 0), one = new Vector3(1, 1, 1), up = new Vector3(0, 1, 0),
		down = new Vector3(0, -1, 0), right = new Vector3(1, 0, 0), forward = new Vector3(0, 0, 1);

	public Vector3(float x, float y, float z)
	{
		this.x = x;
		this.y = y;
		this.z = z;
	}

	public float this[int i]
	{
		// Any index other than 0 or 1 reads or writes z here, while Unity throws an
		// IndexOutOfRangeException for an index outside 0..2.
		get => i == 0 ? x : i == 1 ? y : z;
		set { if (i == 0) x = value; else if (i == 1) y = value; else z = value; }
	}

	public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
	public Vector3 normalized => Normalize(this);
	// A zero vector normalises to zero.
	public static Vector3 Normalize(Vector3 v) => v.magnitude > 1e-5f ? v / v.magnitude : zero;
	public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
	public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
	public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
	public static Vector3 operator *(Vector3 v, float f) => new Vector3(v.x * f, v.y * f, v.z * f);
	public static Vector3 operator *(float f, Vector3 v) => v * f;
	public static Vector3 operator /(Vector3 v, float f) => v * (1 / f);
	public static implicit operator N.Vector3(Vector3 v) => new N.Vector3(v.x, v.y, v.z);
	public static implicit operator Vector3(N.Vector3 v) => new Vector3(v.X, v.Y, v.Z);
	public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
}

public struct Vector2
{
	public float x, y;

	public Vector2(float x, float y)
	{
		this.x = x;
		this.y = y;
	}

	public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
	public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
	public static Vector2 operator *(Vector2 v, float f) => new Vector2(v.x * f, v.y * f);
	public static Vector2 operator *(float f, Vector2 v) => v * f;
	public override string ToString() => $"({x:F2}, {y:F2})";
}

public struct Quaternion
{
	public float x, y, z, w;
	public static readonly Quaternion identity = new Quaternion(0, 0, 0, 1);

	public Quaternion(float x, float y, float z, float w)
	{
		this.x = x;
		this.y = y;
		this.z = z;
		this.w = w;
	}

	N.Quaternion Q => new N.Quaternion(x, y, z, w);
	static Quaternion Of(N.Quaternion q) => new Quaternion(q.X, q.Y, q.Z, q.W);

	public static Quaternion operator *(Quaternion a, Quaternion b) => Of(a.Q * b.Q);
	public static Vector3 operator *(Quaternion q, Vector3 v) => N.Vector3.Transform(v, q.Q);
	public static Quaternion Euler(float x, float y, float z) => Of(N.Quaternion.CreateFromYawPitchRoll(y * Mathf.Deg2Rad, x * Mathf.Deg2Rad, z * Mathf.Deg2Rad));
	public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);
	public static Quaternion Inverse(Quaternion q) => Of(N.Quaternion.Inverse(q.Q));
	public static Quaternion LookRotation(Vector3 forward) => forward.magnitude == 0 ? identity
		: Euler(-MathF.Asin(forward.y / forward.magnitude) * Mathf.Rad2Deg, MathF.Atan2(forward.x, forward.z) * Mathf.Rad2Deg, 0);

	// Each angle in 0..360.
	public Vector3 eulerAngles => new Vector3(Degrees(MathF.Asin(Math.Clamp(2 * (w * x - y * z), -1, 1))),
		Degrees(MathF.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y))), Degrees(MathF.Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z))));
	static float Degrees(float radians) => (radians * Mathf.Rad2Deg % 360 + 360) % 360;
}

public static class Mathf
{
	public const float Deg2Rad = MathF.PI / 180, Rad2Deg = 180 / MathF.PI;
	public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
	public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0, 1);
	public static float Min(float a, float b) => Math.Min(a, b);
	public static float Cos(float f) => MathF.Cos(f);
	public static float Sin(float f) => MathF.Sin(f);
}

public static class Random
{
	/// <summary>
	/// Starts from seed 0, so every run draws the same numbers unless InitState is called, while
	/// Unity seeds its generator differently at each start.
	/// </summary>
	static System.Random random = new System.Random(0);
	public static void InitState(int seed) => random = new System.Random(seed);
	/// <summary>
	/// NextDouble never returns 1, while Unity's Random.value can return 1 as well as 0.
	/// </summary>
	public static float value => (float)random.NextDouble();
	public static int Range(int min, int max) => random.Next(min, max);
}

public record struct Color(float r, float g, float b, float a)
{
	public static readonly Color red = new Color(1, 0, 0, 1), cyan = new Color(0, 1, 1, 1);
}
