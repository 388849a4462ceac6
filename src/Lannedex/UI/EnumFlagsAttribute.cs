using System;
using UnityEngine;

namespace Lannedex.UI {

/// <summary>
/// Use it like: [EnumFlags] public EnumType enumField;
/// </summary>
[AttributeUsage(AttributeTargets.Enum | AttributeTargets.Field)]
public sealed class EnumFlagsAttribute : PropertyAttribute 
{
	/// <summary>
	/// Marks an enum field for flag-style editing, as used on Target fields.
	/// </summary>
	public EnumFlagsAttribute()
	{
	}
}
}
