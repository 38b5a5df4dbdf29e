using System;

namespace PrireFen.IxraVo
{
    /// <summary>
    /// A layer dependency that stays unset when no layer below provides it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IxraVoOptionalLayerDependencyAttribute : IxraVoLayerDependencyAttribute {

        public IxraVoOptionalLayerDependencyAttribute() : base() {}

        public IxraVoOptionalLayerDependencyAttribute(Type type_) : base(type_) {}
	}
}
