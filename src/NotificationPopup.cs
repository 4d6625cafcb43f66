/*
 * Fills a popup dialog from a Popup description and turns the clicked button into that popup's
 * callbacks. Awake finds the header, buttons, body text and image frame once, wires each button to
 * dismiss with its one-based index, and saves the designed layout offsets. Show then writes the
 * texts, shows only the buttons that have labels, and picks the default selection. It stretches
 * the text over the body and hides the image until an icon sprite arrives; only then does it
 * restore the saved image and text layout.
 */
using UnityEngine;
using UnityEngine.UI;

using DraranorMessages;

public class NotificationPopup : PopupDialog
{
    private Text   headerText;
    private Button[] buttons;

    private RectTransform imageFrame;
    private RectTransform textBox;

    private Image    image;
    private Image    sdfImage;

    private Vector2 imageFrameMin, imageFrameMax;
    private Vector2 textBoxMin, textBoxMax;

    private void Awake()
    {
        base.Awake();

        var tx = transform;

        // The child paths are fixed, so Awake fails if the prefab hierarchy is renamed or moved.
        headerText = tx.Find( "Dialog/Header/HeaderText" ).GetComponent <Text>();
        
        var bl = tx.Find( "Dialog/Buttons" );
        buttons = new Button[bl.childCount];
        for( int i=0; i<bl.childCount; i++ )
        {
            buttons[i] = bl.GetChild( i ).GetComponent <Button>();
        }
        for( int i=0; i<buttons.Length; i++ )
        {
            // The index is copied into a fresh local so that each lambda captures its own value,
            // and results start at 1, e.g. the third button dismisses with 3.
            var result = i+1;
            buttons[i].onClick.AddListener( () => DismissWithResult( result ) );
        }

        textBox = tx.Find( "Dialog/Body/Text" ) as RectTransform;
        // The designed offsets are saved here because Show overwrites them and restores them only
        // when an icon loads.
        textBoxMin = textBox.offsetMin;
        textBoxMax = textBox.offsetMax;
        
        imageFrame = tx.Find( "Dialog/Body/Image" ) as RectTransform;
        imageFrameMin = imageFrame.offsetMin;
        imageFrameMax = imageFrame.offsetMax;
        
        image = imageFrame.Find( "Image" ).GetComponent <Image>();
        sdfImage = imageFrame.Find( "SDFImage" ).GetComponent <SdfImage>();
    }

    public void Show( Popup popup )
    {
        gameObject.SetActive(true);

        headerText.text = popup.GetHead();
        textBox.GetComponentInChildren <Text>().text = popup.GetBody();
        
        for( int i=0; i<buttons.Length; i++ )
        {
            // Buttons past the end of buttonLabels, or all of them when it is null, are hidden
            // rather than left with old text.
            bool has = popup.buttonLabels != null && i < popup.buttonLabels.Length;

            if( has )
                buttons[i].GetComponentInChildren <Text>().text = popup.GetButtonLabel( i );
            
            buttons[i].gameObject.SetActive( has );
        }

        // An out-of-range or negative defaultBtn falls back to the first button, e.g. defaultBtn 3
        // with two labels selects button 0.
        int defBtn = popup.defaultBtn >= 0 && popup.buttonLabels != null && popup.defaultBtn < popup.buttonLabels.Length
            ? popup.defaultBtn
            : 0;

        firstSelected = buttons[defBtn];

        // Zero offsets stretch the text over the whole body, and the offsets of one collapse the
        // image frame until a sprite arrives.
        textBox.offsetMin = textBox.offsetMax = Vector2.zero;
        imageFrame.offsetMin = imageFrame.offsetMax = Vector2.one;

        if( !string.IsNullOrEmpty( popup.icon.url ) )
        {
            imageCache.FetchSprite( popup.icon.url, sprite => {
                // Unity's overloaded null check catches a popup destroyed while the fetch was
                // pending, and a failed fetch keeps the text-only layout.
                if( this == null || sprite == null )
                    return;
         
                sdfImage.enabled = popup.icon.sdf;
                image.enabled = !popup.icon.sdf;

                if( popup.icon.sdf )
                {
                    sdfImage.sprite = sprite;
                    sdfImage.color = popup.icon.color;
                }
                else
                {
                    image.sprite = sprite;
                    image.color = popup.icon.color;
                }

                textBox.offsetMin = textBoxMin;
                textBox.offsetMax = textBoxMax;
                
                imageFrame.offsetMin = imageFrameMin;
                imageFrame.offsetMax = imageFrameMax;
            });
        }

        Show( result => {
            // A positive result runs the matching button action, e.g. result 2 runs
            // buttonActions[1]; otherwise onAbort runs, and onClose runs in both cases.
            if( result > 0 && popup.buttonActions != null && popup.buttonActions[result-1] != null )
                popup.buttonActions[result-1]();
            else if( popup.onAbort != null )
                popup.onAbort();

            if( popup.onClose != null )
                popup.onClose();
        });
    }
}
