using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using UnityEngine;

// Sprites loaded from file:// or http:// URLs, each loaded once and kept by URL.
public class ImageCache
{
    private Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();

    // Hands null to the callback when the image can't be loaded.
    public void FetchSprite( string url, Action<Sprite> callback )
    {
        Sprite sprite;
        if( !sprites.TryGetValue( url, out sprite ) )
        {
            var tex = new Texture2D( 2, 2 );
            if( tex.LoadImage( Load( url ) ) )
                sprites[url] = sprite = Sprite.Create( tex, new Rect( 0, 0, tex.width, tex.height ), new Vector2( 0.5f, 0.5f ) );
        }
        callback( sprite );
    }

    private static byte[] Load( string url )
    {
        try
        {
            var uri = new Uri( url );
            if( uri.IsFile )
                return File.ReadAllBytes( uri.LocalPath );
            using( var http = new HttpClient() )
                return http.GetByteArrayAsync( uri ).Result;
        }
        catch( Exception )
        {
            return new byte[0];
        }
    }
}
