/*
 * An attribute for properties only, carrying an optional Type that stays null when the
 * parameterless constructor is used.
 */
using System;

namespace PrireFen.IxraVo
{
    [AttributeUsage(AttributeTargets.Property)]
    public class IxraVoLayerDependencyAttribute : Attribute {

        protected internal Type m_type;

        public IxraVoLayerDependencyAttribute() : base() {}

        public IxraVoLayerDependencyAttribute(Type type_) : base() {
            m_type = type_;
        }
	}
}
