/*
 * Declares two empty marker attributes that carry no data or behavior.
 */
using System;

namespace LORVEVEX.Attributes {
	public class LorvevexDeprecated : Attribute {
	}

	public class VisibleForTestingAttribute : Attribute {}
}
