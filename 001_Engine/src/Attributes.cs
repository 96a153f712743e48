/*
 * Marks a field as an editable pawn property, with an optional display name fixed at construction
 * and a settable free-text description.
 */
using System;

namespace TheEngine
{
	[AttributeUsage( AttributeTargets.Field, Inherited = false, AllowMultiple = false )]
	public sealed class PawnPropertyAttribute : Attribute
	{
		private readonly string displayName;

		public PawnPropertyAttribute()
		{
			displayName = null;
		}

		public PawnPropertyAttribute( string displayName )
		{
			this.displayName = displayName;
		}

		public string DisplayName
		{
			get { return displayName; }
		}

		public string Description { get; set; }
	}
}
