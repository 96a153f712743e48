using Microsoft.Xna.Framework;

namespace TheEngine
{
	/// <summary>
	/// Something that eyes can look at.
	/// </summary>
	public interface IEyeTarget
	{
		Vector2 EyeTarget { get; }
	}
}
