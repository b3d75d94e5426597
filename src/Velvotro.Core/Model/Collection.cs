using System;
using System.Collections.Generic;
using ProtoBuf;
using Velvotro.Icons.Common.Model;

namespace Velvotro.Core.Model
{
	/// <summary>
	/// A user's collection of icons, kept by the user repository and synced with the server. The
	/// icons carry their own SVG. Id is null for a collection the server has not seen yet.
	/// </summary>
	[ProtoContract]
	public class Collection
	{
		[ProtoMember(1)]
		public string Id { get; set; }
		[ProtoMember(2)]
		public string Name { get; set; }
		[ProtoMember(3)]
		public List<Icon> Icons { get; set; } = new List<Icon>();
		[ProtoMember(4)]
		public string Link { get; set; }
		[ProtoMember(5)]
		public DateTime Created { get; set; }
		[ProtoMember(6)]
		public DateTime Modified { get; set; }
		[ProtoMember(7)]
		public bool IsDefault { get; set; }
		[ProtoMember(8)]
		public bool IsRecentlyDownloaded { get; set; }
		[ProtoMember(9)]
		public int Revision { get; set; }
	}
}
