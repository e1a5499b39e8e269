using UnityEngine;

/// <summary>
/// Extension class to interact with the Unity 5.5+ Particle System
/// </summary>
public static class ParticleSystemExtension
{
	/// <summary>
	/// Enables or disables the particles to be emitted.
	/// </summary>
	/// <param name="enabled">Enabled.</param>
	public static void EnableEmission( this ParticleSystem particleSystem, bool enabled )
	{
		// The emission module is a struct handle; assigning through a local writes back to the
		// particle system.
		var emission = particleSystem.emission;
		emission.enabled = enabled;
	}

	/// <summary>
	/// Gets the emission rate of the ParticleSystem
	/// </summary>
	/// <returns>The emission rate.</returns>
	/// <param name="particleSystem">Particle System</param>
	public static float GetEmissionRate( this ParticleSystem particleSystem )
	{
		return particleSystem.emission.rate.constantMax;
	}

	/// <summary>
	/// Sets the emission rate of ParticleSystem
	/// </summary>
	/// <param name="emissionRate">Emission rate.</param>
	public static void SetEmissionRate( this ParticleSystem particleSystem, float emissionRate )
	{
		var emission = particleSystem.emission;
		// The rate curve is a copy, so it has to be assigned back after the change.
		var rate = emission.rate;
		rate.constantMax = emissionRate;
		emission.rate = rate;
	}
}
