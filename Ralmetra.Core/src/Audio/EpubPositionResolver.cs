/*
 * Newtonsoft contract resolver that renames EpubPosition's position and chapterIndex members to
 * pos and ch in JSON. Members of every other type keep their default names.
 * AudioMeta.SerializerOpts uses it, so writing and reading must both use those settings.
 */
namespace Ralmetra.Core.Audio
{
	using System;
	using System.Reflection;
	using Ralmetra.Core.Epub;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Serialization;

	public class EpubPositionResolver : DefaultContractResolver
	{
		protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
		{
			var property = base.CreateProperty(member, memberSerialization);

			// Only members declared on EpubPosition itself are renamed.
			if (property.DeclaringType == typeof(EpubPosition))
			{
				if (property.PropertyName.Equals("position", StringComparison.OrdinalIgnoreCase))
					property.PropertyName = "pos";

				if (property.PropertyName.Equals("chapterIndex", StringComparison.OrdinalIgnoreCase))
					property.PropertyName = "ch";

				return property;
			}

			return property;
		}
	}
}
