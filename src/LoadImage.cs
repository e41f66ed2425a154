/*
 * Fills a UI Image with a player's or bot's picture. The picture comes from a sprite bundled in
 * Resources, from a cached base64 image, or from a download. Bundled sprites are loaded once into
 * a dictionary that every instance shares. A downloaded picture is stored as base64 JPG in
 * UIController's imageDictionary and saved, so the next request for that id is served from the
 * cache branch. When the parent has a second child, that child is a text placeholder that shows
 * the name's initial until a picture is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public class LoadImage : MonoBehaviour
{
    /// <summary>
    /// Keyed by sprite name and shared by every LoadImage; loadAllSprites and addSpriteToMemory
    /// fill it.
    /// </summary>
    private static Dictionary<string, Sprite> spriteMap = new Dictionary<string, Sprite>();
    private static bool allSpriteLoaded = false;
    public void loadAllSprites()
    {
        // Loads every sprite under the resource path named like the bot sprite sheet; a later
        // sprite with the same name overwrites an earlier one in the map.
        Sprite[] arrSprites = Resources.LoadAll<Sprite>(UIController.instance.botSpriteSheet.name);
        
        for (int i = 0; i < arrSprites.Length; i++)
        {
            spriteMap[arrSprites[i].name] = arrSprites[i];
        }
        allSpriteLoaded = true;
    }

    /// <summary>
    /// Registers a sprite under any id; an existing entry with that id is replaced.
    /// </summary>
    public void addSpriteToMemory(string spriteId, Sprite spriteObj)
    {
        spriteMap[spriteId] = spriteObj;
    }

    public bool isSpritePresentInMemory(string id)
    {
        return spriteMap.ContainsKey(id);
    }

    public IEnumerator LoadUserData(string id, string name, string fbUrl = "")
    {
        var dict = UIController.instance.imageDictionary;
        // With a non-empty name and a sibling placeholder, this image is hidden and the
        // placeholder shows the name's first letter in upper case, e.g. "bob" shows "B".
        if (this.transform.parent.childCount > 1 && !name.Equals(string.Empty))
        {
            gameObject.SetActive(false);
            this.transform.parent.GetChild(1).gameObject.SetActive(true);
            this.transform.parent.GetChild(1).GetComponent<Text>().text = name[0].ToString().ToUpper();
        }
        else
        {
            gameObject.SetActive(true);
        }

        if (id == string.Empty && fbUrl == string.Empty)
        {
            //nothing to do

        }
        else if (Regex.IsMatch(id, "[a-zA-Z]"))
        {
            // An id containing any letter is taken as a bundled bot picture; ids made only of
            // digits fall through to the cache or download branches.
            Texture2D adTexture = Resources.Load(id, typeof(Texture2D)) as Texture2D;

            if (!allSpriteLoaded)
                loadAllSprites();

            if (allSpriteLoaded)
            {
                // Turns a resource path into the sprite key, e.g. "botProfiles/7" becomes
                // "sprites-7".
                if (id.IndexOf("botProfiles") >= 0)
                    id = id.Replace("botProfiles/", "sprites-");

                GetComponent<Image>().sprite = spriteMap[id];
            }
            gameObject.SetActive(true);
            if (this.transform.parent.childCount > 1)
            {
                this.transform.parent.GetChild(1).gameObject.SetActive(false);
            }
        }

        else if (dict.ContainsKey(id))
        {
            // Cached pictures are base64 text; LoadImage replaces the 128x128 texture's size and
            // contents with the decoded image.
            var bytes = Convert.FromBase64String(dict[id]);
            var tex = new Texture2D(128, 128, TextureFormat.RGB565, false);
            tex.LoadImage(bytes);
            Debug.Log("id = " + id);
            var sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            GetComponent<Image>().sprite = sprite;
            gameObject.SetActive(true);
            if (this.transform.parent.childCount > 1)
            {
                this.transform.parent.GetChild(1).gameObject.SetActive(false);
            }
        }
        else
        {
            WWW url;
            // fbUrl is used only when there is no id; otherwise the picture is requested from the
            // Facebook Graph picture endpoint for that id.
            if (fbUrl != string.Empty && id == string.Empty)
            {
                url = new WWW(fbUrl);
            }
            else
            {
                url = new WWW("https://graph.facebook.com/" + id + "/picture?type=large&height=200&width=200");
            }
            Texture2D tex = new Texture2D(128, 128, TextureFormat.RGB565, false);
            // Suspends the coroutine until the download ends; on error the image and placeholder
            // stay as they were set above.
            yield return url;
            if (url.error != null)
            {
                Debug.Log("There was some error....");

            }
            else
            {
                gameObject.SetActive(true);
                if (this.transform.parent.childCount > 1)
                {
                    this.transform.parent.GetChild(1).gameObject.SetActive(false);
                }
                url.LoadImageIntoTexture(tex);
                if (gameObject.activeSelf)
                {
                    GetComponent<Image>().sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                }
                var bytes = tex.EncodeToJPG();
                var encodedText = Convert.ToBase64String(bytes);
                // Only downloads that have an id are cached, each id is added once, and the
                // dictionary is saved right after.
                if (id != string.Empty && !UIController.instance.imageDictionary.ContainsKey(id))
                {
                    UIController.instance.imageDictionary.Add(id, encodedText);
                    UIController.instance.SaveFbImages();
                }
            }
            url.Dispose();
        }
    }
}
