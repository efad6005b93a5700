/*
 * Asks the player to confirm an alliance war building action. It shows a background texture, a
 * description and the confirm text from the parameter, and offers three buttons. Each button runs
 * its callback from the parameter, when one is set, and then closes the popup by ID. The caller
 * decides what confirm, cancel and no-remind mean.
 */
using UnityEngine;
using System;
namespace UI
{
    public class AllianceWarBuildingConfirmPopup : Popup
    {
        public class Parameter : Popup.PopupParameter
        {
            public string ConfirmText;
            public string TexturePath;
            public string DescriptionText;
            public TileData tileData;
            public Action OnConfirmCallback;
            public Action OnCancelCallback;
            public Action OnNoRemindCallback;
        }

        [SerializeField] private UITexture _textureBg;
        [SerializeField] private UILabel _labelDescription;
        [SerializeField] private UILabel _labelConfirm;

        /// <summary>
        /// Copied from the parameter in OnShow; the no-remind button requires it.
        /// </summary>
        private TileData _tileData;
        private Parameter _parameter;

        public override void OnShow(UIControler.UIParameter orgParam)
        {
            base.OnShow(orgParam);
            _parameter = orgParam as Parameter;
            if (_parameter != null)
            {
                _tileData = _parameter.tileData;
            }
            // The texture at TexturePath is built into the background, and both labels take their
            // text straight from the parameter.
            BuilderFactory.Instance.HandyBuild(_textureBg, _parameter.TexturePath, null, true, true, string.Empty);
            _labelDescription.text = _parameter.DescriptionText;
            _labelConfirm.text = _parameter.ConfirmText;
        }

        public override void OnHide(UIControler.UIParameter orgParam)
        {
            base.OnHide(orgParam);
        }

        public void OnCloseClick()
        {
            if (_parameter != null && _parameter.OnCancelCallback != null)
            {
                _parameter.OnCancelCallback();
            }
            UIManager.inst.ClosePopup(ID);
        }

        public void OnNoRemindClick()
        {
            // Without tile data the click does nothing, and the popup stays open.
            if (_tileData == null)
            {
                return;
            }
            if (_parameter != null && _parameter.OnNoRemindCallback != null)
            {
                _parameter.OnNoRemindCallback();
            }
            UIManager.inst.ClosePopup(ID);
        }

        public void OnOkayClick()
        {
            // The callback runs before ClosePopup, so it executes while the popup is still open,
            // as in the other two handlers.
            if (_parameter != null && _parameter.OnConfirmCallback != null)
            {
                _parameter.OnConfirmCallback();
            }
            UIManager.inst.ClosePopup(ID);
        }
    }
}
