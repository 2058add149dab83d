/*
 * A DescriptionAttribute whose text is looked up by key in a resource type's ResourceManager each
 * time Description is read.
 */
using System.ComponentModel;
using System.Resources;

namespace Elvedex.SYRELIN.Application.Tools
{
	public class LocalizedDescriptionAttribute : DescriptionAttribute
	{
		private readonly ResourceManager _resourceManager;
		private readonly string _resourceKey;

		public LocalizedDescriptionAttribute(string resourceKey, System.Type resourceType)
		{
			_resourceManager = new ResourceManager(resourceType);
			_resourceKey = resourceKey;
		}

		public override string Description
		{
			get
			{
				string displayName = _resourceManager.GetString(_resourceKey);

				// A missing or blank entry for the key Foo returns "[[Foo]]".
				return string.IsNullOrWhiteSpace(displayName) ? string.Format("[[{0}]]", _resourceKey) : displayName;
			}
		}
	}
}
