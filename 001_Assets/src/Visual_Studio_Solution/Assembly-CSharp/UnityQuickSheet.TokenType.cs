/*
 * Names three token kinds: a comma, a quote or a value.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityQuickSheet {
	public enum TokenType {
		Comma,
		Quote,
		Value
	}

}
