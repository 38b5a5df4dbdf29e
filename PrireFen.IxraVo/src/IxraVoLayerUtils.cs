/*
 * Builds, configures, clones and searches chains of IIxraVoLayer objects linked through NextLayer,
 * and fills layer dependencies. BuildAndConfigureChain links an array in order, records the head
 * in the config and configures the layers. The head-only ConfigureChain first walks NextLayer to
 * gather that array. CloneChain clones each layer and rebuilds a configured chain from the copies.
 * ConfigureDependencies uses reflection to set marked properties from the layers below.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Text;

using PrireFen.IxraVo;

namespace PrireFen.IxraVo {

	public class IxraVoLayerUtils {

		public static IIxraVoLayer BuildAndConfigureChain(IxraVoLayerConfig config_, params IIxraVoLayer[] layers_) {
			if (layers_.Length > 0) {
				config_.HeadOfChain = layers_[0];
			}
			// For layers A, B, C this sets A.NextLayer to B and B.NextLayer to C, while C keeps
			// whatever NextLayer it already had.
			for (int i = 0; i < (layers_.Length - 1); ++i) {
				layers_[i].NextLayer = layers_[i + 1];
			}
			ConfigureChain(config_, layers_);
			return layers_[0];
		}

		public static IIxraVoLayer BuildChain(params IIxraVoLayer[] layers_) {
			for (int i = 0; i < (layers_.Length - 1); ++i) {
				layers_[i].NextLayer = layers_[i + 1];
			}
			return layers_[0];
		}

		public static void ConfigureChain(IxraVoLayerConfig config_, IIxraVoLayer headLayer_) {
			config_.HeadOfChain = headLayer_;

			ArrayList layers = new ArrayList();
			for (IIxraVoLayer layer = headLayer_; layer != null; layer = layer.NextLayer) {
				layers.Add(layer);
			}
			IIxraVoLayer[] ary = (IIxraVoLayer[])layers.ToArray(typeof(IIxraVoLayer));

			ConfigureChain(config_, ary);
		}

		public static void ConfigureChain(IxraVoLayerConfig config_, IIxraVoLayer[] layers_) {
			// Runs from tail to head, so for A, B, C the order is C, B, A, and each layer is
			// configured after every layer below it.
			for (int i = layers_.Length - 1; i >= 0; i--) {
				layers_[i].Configure(config_);
			}
		}

		public static IIxraVoLayer CloneChain(IIxraVoLayer headLayer_, IxraVoLayerConfig config_) {
			return CloneChain(headLayer_, config_, 10);
		}

		public static IIxraVoLayer CloneChain(IIxraVoLayer root_, IxraVoLayerConfig config_, int sizeHint_) {
			ArrayList layers = new ArrayList(sizeHint_);
			for (IIxraVoLayer layer = root_; layer != null; layer = layer.NextLayer) {
				// Each layer must implement ICloneable, or the cast throws InvalidCastException;
				// the copies are relinked in the source order.
				layers.Add(((ICloneable)layer).Clone());
			}
			IIxraVoLayer[] ary = (IIxraVoLayer[])layers.ToArray(typeof(IIxraVoLayer));
			BuildAndConfigureChain(config_, ary);
			return ary[0];
		}

		public static void AssignChain(IIxraVoLayer srcRoot_, IIxraVoLayer desRoot_) {
			IIxraVoLayer srcLayer = srcRoot_;
			IIxraVoLayer desLayer = desRoot_;
			// Walks both chains in step and stops at the end of the shorter one, so extra layers
			// in the longer chain are left untouched.
			while (srcLayer != null && desLayer != null) {
				desLayer.Assign(srcLayer);
				srcLayer = srcLayer.NextLayer;
				desLayer = desLayer.NextLayer;
			}
		}

		public static IIxraVoLayer FindFirstImplementationInChain(IIxraVoLayer layer_, Type type_) {
			IIxraVoLayer found;
			// Checks layer_ itself first and then hands off to the next layer's
			// FindFirstImplementation, so the search covers layer_ and everything below it.
			if (type_.IsInstanceOfType(layer_)) {
				found = layer_;
			} else if (layer_.NextLayer != null) {
				found = layer_.NextLayer.FindFirstImplementation(type_);
			} else {
				found = null;
			}
			return found;
		}

		/// <summary>
		/// For each public property marked with IxraVoLayerDependencyAttribute, sets the first
		/// layer below layer_ of the required type. Optional ones that are not found stay unset.
		/// Required ones that are missing are all gathered into one exception, e.g. "LayerX needs:
		/// TypeA TypeB ".
		/// </summary>
		public static void ConfigureDependencies(IIxraVoLayer layer_) {
			object layer = layer_;
			Type type = layer.GetType();
			PropertyInfo[] properties = type.GetProperties();

			// Collecting the missing dependencies
			bool missing = false;
			StringBuilder error = new StringBuilder();
			error.Append(layer_.GetType().ToString());
			error.Append(" needs: ");

			foreach (PropertyInfo property in properties) {
				object[] attributes = property.GetCustomAttributes(typeof(IxraVoLayerDependencyAttribute), true);
				foreach (object a in attributes) {
					IxraVoLayerDependencyAttribute attribute = a as IxraVoLayerDependencyAttribute;
					if (attribute != null) {
						bool optional = (attribute is IxraVoOptionalLayerDependencyAttribute);
						if (layer_.NextLayer == null) {
							if (optional) {
								continue;
							} else {
								string msg = "Cannot configure layer dependency for " + layer_.GetType().ToString() + ". It doesn't have next layer set.";
								throw new IxraVoInvalidLayerConfigurationException(msg);
							}
						}
						// A null m_type on the attribute means the property's own type is searched
						// for.
						Type layerType = attribute.m_type;
						if (layerType == null) {
							layerType = property.PropertyType;
						}
						// The search starts at the next layer, so layer_ never satisfies its own
						// dependency.
						IIxraVoLayer found = layer_.NextLayer.FindFirstImplementation(layerType);
						if (found == null && !optional) {
							// mark as missing
							if (!missing) {
								missing = true;
							}
							error.Append(layerType.ToString() + " ");
						} else if (found != null) {
							// set the value
							property.SetValue(layer, found, null);
						}
					}
				}
			}

			// Thrown only after every property is examined, so found dependencies are still set
			// even when some required ones are missing.
			if (missing) {
				throw new IxraVoInvalidLayerConfigurationException(error.ToString());
			}
		}
	}

}
