/*
 * Pool kinds, despawn modes and component-handling flags; the flag value 3 sets both flags.
 */
using System;
using UnityEngine;

namespace QuickPool
{
	public enum PoolType {GameObject, AudioSource, ParticleSystem}
	public enum DespawnMode {Deactivate, Move}

	[Flags]
	public enum ComponentHandlingType {playOnSpawn = 1, stopOnDespawn = 2}
}
