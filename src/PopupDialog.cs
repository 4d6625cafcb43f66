using UnityEngine;
using UnityEngine.UI;

// A dialog that opens with Show and hands one result to its callback when dismissed.
public class PopupDialog : MonoBehaviour
{
    public Button firstSelected;
    public ImageCache imageCache;

    private System.Action<int> onResult;

    protected void Awake()
    {
        imageCache = new ImageCache();
    }

    public void Show( System.Action<int> onResult )
    {
        this.onResult = onResult;
        gameObject.SetActive( true );
        firstSelected.Select();
    }

    public void DismissWithResult( int result )
    {
        gameObject.SetActive( false );
        var cb = onResult;
        onResult = null;
        if( cb != null )
            cb( result );
    }
}
