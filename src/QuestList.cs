/*
 * Declares an empty MVCElement subclass with no members of its own.
 */
using UnityEngine;


public class QuestList : MVCElement {
}
