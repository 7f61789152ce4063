/*
 * Sets the quit screen's label to the localized TXT_TITLE_QUIT text, then runs base setup.
 */
using UnityEngine;

public class QuitScreen : BaseScreen
{
#region Awake & Start

    public QuitScreen()
    {}

    public override void Awake()
    {
        DebugManager.Print("QuitScreen::Awake()");
        m_strLabel = "TXT_TITLE_QUIT".L();
        
        base.Awake();
    }

#endregion
}
