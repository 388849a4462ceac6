/*
 * Marker attribute for fields and properties that carries no data of its own.
 */
using UnityEngine;

namespace Lannedex.UI
{
	[System.AttributeUsage(System.AttributeTargets.Field | System.AttributeTargets.Property)]
	public sealed class SecFieldAttribute : PropertyAttribute
	{
	}
}
