/*
 * Base for dialog list rows, holding the name, description and icon UI references that subclasses
 * fill in.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace LORVEVEX.ShipHUD.ShipModDialogRelated
{
public abstract class BaseListItem : MonoBehaviour
{
    [SerializeField] protected Text nameText;
    [SerializeField] protected Text descriptionText;
    [SerializeField] protected Image iconImage;
}
}
