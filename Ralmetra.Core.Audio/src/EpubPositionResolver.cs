/*
 * Shortens the JSON names of EpubPosition's members to pos and ch; members of other types keep the
 * names the base resolver gives.
 */
using System;
using System.Reflection;
using Ralmetra.Core.Epub;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Ralmetra.Core.Audio {
	public class EpubPositionResolver:DefaultContractResolver {

		protected override JsonProperty CreateProperty(MemberInfo member,MemberSerialization memberSerialization) {
			var prop=base.CreateProperty(member,memberSerialization);
			// Only members declared on EpubPosition itself are renamed.
			if(prop.DeclaringType!=typeof(EpubPosition)) return prop;
			if(prop.PropertyName.Equals("position",StringComparison.OrdinalIgnoreCase)) prop.PropertyName="pos";
			if(prop.PropertyName.Equals("chapterIndex",StringComparison.OrdinalIgnoreCase)) prop.PropertyName="ch";
			return prop;
		}
	}
}
