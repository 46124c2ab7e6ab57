/*
 * Minimal ResetableModel with no state and an empty ResetModel.
 */
using UnityEngine;

public class TemplateModel : MVCElement, ResetableModel
{
	public void ResetModel()
	{
	}
}
