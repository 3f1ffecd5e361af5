using Ralmetra.Mobile.Common.Publication;

namespace Ralmetra.Reader.Db.Configuration
{
	/// <summary>
	/// View metadata that is serialized in platform-specific file.
	/// </summary>
	public abstract class AbstractViewInfo
	{
		/// <summary>
		/// Gets/sets the view id.
		/// Ids are common for different platforms.
		/// </summary>
		protected internal int Id { get; set; }

		/// <summary>
		/// Gets/sets the view name.
		/// </summary>
		public string Name { get; protected internal set; }

		/// <summary>
		/// Constructor.
		/// </summary>
		internal AbstractViewInfo(int id, string name)
		{
			Id = id;
			Name = name;
		}

		/// <summary>
		/// Equals implementation.
		/// </summary>
		public override bool Equals(object obj)
		{
			// Equality depends on Id alone: Name and the concrete subclass are ignored, so two
			// different subclasses with the same Id compare equal.
			if (obj == null || !(obj is AbstractViewInfo))
				return false;

			return (obj as AbstractViewInfo).Id == Id;
		}

		/// <summary>
		/// GetHashCode() implementation.
		/// </summary>
		public override int GetHashCode()
		{
			// Uses Id to match Equals, so equal views also share a hash code.
			return Id;
		}
	}
}
