/*
 * Popup hosting the handbook content. Each show first hides the content, which destroys its
 * groups, and then rebuilds it. Hiding the popup tears the content down again.
 */
using UnityEngine;
using UI;

public class DragonEmblemHandbookPopup : Popup
{
  public DragonEmblemHandbookContent content;

  public override void OnShow (UIControler.UIParameter orgParam)
  {
    base.OnShow (orgParam);
    UpdateUI ();
  }

  public override void OnHide (UIControler.UIParameter orgParam)
  {
    base.OnHide (orgParam);
    HideAllContent ();
  }

  #region Private

  private void UpdateUI()
  {
    HideAllContent ();
    content.Show ();
  }

  private void HideAllContent()
  {
    content.Hide ();
  }

  #endregion

  public void OnCloseBtnClicked()
  {
    UIManager.inst.ClosePopup (ID);
  }

}
