using System;

// A seeded generator: L'Ecuyer's three-component Tausworthe generator (taus88), whose state is the
// three words the game seeds (efe/Seed, with 0x249248ED and 0x333332F9 as the usual second and third
// words), reads and restores (SeedA, SeedB, SeedC). The same state always gives the same numbers.
internal class RandomSource
{
	// The state. A word set from outside (a demo's seeds, a resync) also becomes the start that
	// Restart goes back to.
	internal uint SeedA
	{
		get { return this.m_A; }
		set { this.m_A = this.m_Start[0] = value; }
	}

	internal uint SeedB
	{
		get { return this.m_B; }
		set { this.m_B = this.m_Start[1] = value; }
	}

	internal uint SeedC
	{
		get { return this.m_C; }
		set { this.m_C = this.m_Start[2] = value; }
	}

	private uint m_A;

	private uint m_B;

	private uint m_C;

	private uint[] m_Start = new uint[3];

	private uint[] m_Pushed;

	private uint[] m_Paused;

	// A fixed start, the same in every copy of the program: a match starts from it (Restart), so the
	// two copies of an online match draw the same numbers.
	internal RandomSource() : this(12345u)
	{
	}

	internal RandomSource(uint seed)
	{
		this.Seed(seed, 613566701u, 858993401u);
	}

	internal uint iwf
	{
		get { return this.SeedA; }
		set { this.SeedA = value; }
	}

	internal uint iwg
	{
		get { return this.SeedB; }
		set { this.SeedB = value; }
	}

	internal uint iwh
	{
		get { return this.SeedC; }
		set { this.SeedC = value; }
	}

	internal void Seed(uint a, uint b, uint c)
	{
		this.SeedA = a;
		this.SeedB = b;
		this.SeedC = c;
	}

	internal void Init(uint a, uint b, uint c)
	{
		this.Seed(a, b, c);
	}

	internal void efe(uint a, uint b, uint c)
	{
		this.Seed(a, b, c);
	}

	// Back to the state of the last Seed.
	internal void Restart()
	{
		this.Set(this.m_Start);
	}

	internal void Assign(RandomSource other)
	{
		this.Set(other.State());
		this.m_Start = (uint[])other.m_Start.Clone();
	}

	// PushState keeps the state and PopState brings it back, so the draws in between leave no trace.
	internal void PushState()
	{
		this.m_Pushed = this.State();
	}

	internal void PopState()
	{
		if (this.m_Pushed != null)
		{
			this.Set(this.m_Pushed);
			this.m_Pushed = null;
		}
	}

	// While the game is paused the draws do not move the sequence on.
	internal void Pause()
	{
		if (this.m_Paused == null)
		{
			this.m_Paused = this.State();
		}
	}

	internal void Resume()
	{
		if (this.m_Paused != null)
		{
			this.Set(this.m_Paused);
			this.m_Paused = null;
		}
	}

	private uint[] State()
	{
		return new uint[] { this.m_A, this.m_B, this.m_C };
	}

	private void Set(uint[] state)
	{
		this.m_A = state[0];
		this.m_B = state[1];
		this.m_C = state[2];
	}

	// A draw of 29 bits: as a raw Fixed it lies in 0 (included) to 1 (excluded).
	internal uint NextRaw()
	{
		return this.Next() >> 3;
	}

	private uint Next()
	{
		uint b = ((this.m_A << 13) ^ this.m_A) >> 19;
		this.m_A = ((this.m_A & 0xFFFFFFFEu) << 12) ^ b;
		b = ((this.m_B << 2) ^ this.m_B) >> 25;
		this.m_B = ((this.m_B & 0xFFFFFFF8u) << 4) ^ b;
		b = ((this.m_C << 3) ^ this.m_C) >> 11;
		this.m_C = ((this.m_C & 0xFFFFFFF0u) << 17) ^ b;
		return this.m_A ^ this.m_B ^ this.m_C;
	}

	// 0 (included) to 1 (excluded).
	internal float NextFloat()
	{
		return (this.Next() >> 8) * (1f / 16777216f);
	}

	internal float eez()
	{
		return this.NextFloat();
	}

	// 0 to max - 1.
	internal int NextInt(int max)
	{
		return (max > 0) ? (int)(this.NextFloat() * max) : 0;
	}

	internal int efb(int max)
	{
		return this.NextInt(max);
	}

	internal int Range(int max)
	{
		return this.NextInt(max);
	}

	// A normal draw around mean with the given deviation, kept within mean +- limit (0: no limit).
	internal float NextGaussian(float mean, float deviation, float limit)
	{
		double u = 1.0 - this.NextFloat();
		double v = this.NextFloat();
		float value = mean + deviation * (float)(Math.Sqrt(-2.0 * Math.Log(u)) * Math.Cos(2.0 * Math.PI * v));
		return (limit > 0f) ? Math.Clamp(value, mean - limit, mean + limit) : value;
	}

	internal float NextSpread(float limit, float deviation, float center)
	{
		return this.NextGaussian(center, deviation, limit);
	}

	// center +- spread, the offset's size raised to power (1 spreads evenly).
	internal float Range(float center, float spread, float power)
	{
		float u = this.NextFloat() * 2f - 1f;
		return center + spread * Math.Sign(u) * (float)Math.Pow(Math.Abs(u), power);
	}
}
