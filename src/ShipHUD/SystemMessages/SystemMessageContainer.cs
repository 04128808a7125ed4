using LORVEVEX.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace LORVEVEX.ShipHUD.SystemMessages
{
  public class SystemMessageContainer
    : SingletonBehaviour<SystemMessageContainer>
  {
    #region Inspector
    [SerializeField] Transform itemTemplate;
    [SerializeField] int maxItems = 9;
    #endregion

    #region Event handlers
    void Start()
    {
      itemTemplate.gameObject.SetActive(false);
    }
    #endregion

    #region Public API
    public static void NewMessage(string messageText)
    {
      Instance.AddMessage(messageText);
    }

    public void AddMessage(string messageText)
    {
      // Child 0 is the inactive template and is counted in childCount, so the oldest message is
      // child 1. With maxItems 9, this fires when 8 or more children already exist.
      if (transform.childCount + 1 >= maxItems)
      {
        Destroy(transform.GetChild(1).gameObject);
      }

      var inst = Instantiate(itemTemplate, transform);

      inst.transform.SetAsLastSibling();
      inst.gameObject.SetActive(true);
      inst.GetComponent<SystemMessage>().SetText(messageText);
      // The layout is rebuilt immediately so the new item is positioned in this frame.
      LayoutRebuilder.ForceRebuildLayoutImmediate(
        GetComponent<RectTransform>()
      );
    }
    #endregion
  }
}
