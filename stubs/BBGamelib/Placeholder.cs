// Stand-in for BBGamelib (not the real engine): the size every missing piece of art gets, so that it can be laid out and touched.
using UnityEngine;

namespace BBGamelib
{
	internal static class Placeholder
	{
		internal static readonly Vector2 Size = new Vector2(100, 100);
	}
}
