/*
 * Edits the pet texture in spriteRenderer in place and records every pixel it changes so the edit
 * can be undone and redone. The paint methods (pencil, pattern, smart and quick fill) write pixels
 * and add each old color to undoActions and each new color to redoActions of one private recording
 * list. startRecord must clear that list before an edit, and stopRecord then pushes it as one
 * entry onto editorContext.undos. undo and redo move entries between editorContext.undos and
 * editorContext.redos and write the stored colors back. Most tools pair a pixel at column x with a
 * pixel at x + 256, which the code calls its shadow, while checkBodyPart and changeBodyPart
 * compare or copy fixed rectangles between the texture and a sprite sheet.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System;
using System.IO.Compression;

// A helper script to modify and save the pet skin during customization
public class ToolHelper {
    /// <summary>
    /// Holds the shared undo and redo lists; it must be assigned before stopRecord, undo or redo
    /// run.
    /// </summary>
    public EditorContext editorContext;
    // The image that contains the complete pet body
    public Image spriteRenderer;
    // The body part image that player wants to replaces
    public Sprite bodyPartRenderer;
    // The pattern that player wants to add
    public Image patternRenderer;

    // A pixel action list which records any color changes made to the pet skin
    private TexturePixelActionList recordedTexturePixelActionList = new TexturePixelActionList();

    // Start recording pet skin color changes
    // When the player applies or makes changes to the pet skin, the recordedTexturePixelActionList will record it
    public void startRecord() {
        // Both lists are reused for every edit, so they must be cleared before painting starts, or
        // stopRecord would store pixels from an earlier edit again.
        recordedTexturePixelActionList.undoActions.Clear();
        recordedTexturePixelActionList.redoActions.Clear();
    }

    // Stop recording pet skin color changes
    // When it's stopped, the colors stored in recordedTexturePixelActionList adds to the editor context undo list
    // The editor context machines the undo and redo list for the pet skin colors
    public void stopRecord() {
        // Copies the recorded actions into a new list so the entry pushed onto editorContext.undos
        // is not emptied by the next startRecord; the TexturePixelAction objects themselves are
        // shared, not copied.
        TexturePixelActionList list = new TexturePixelActionList();

        // Reversing makes undo restore colors in the opposite order to how they were changed, so a
        // pixel changed twice ends with its earliest color. Example: red to blue to green records
        // old colors [red, blue]; reversed to [blue, red], undo writes blue then red and the pixel
        // ends red.
        recordedTexturePixelActionList.undoActions.Reverse();
        foreach (TexturePixelAction item in recordedTexturePixelActionList.undoActions)
        {
            list.undoActions.Add(item);
        }
        foreach (TexturePixelAction item in recordedTexturePixelActionList.redoActions)
        {
            list.redoActions.Add(item);
        }

        Debug.Log("TPA undos::" + list.undoActions.Count);
        Debug.Log("TPA redos::" + list.redoActions.Count);
        // An edit that changed no pixels adds no entry; the redo list is checked too, so an entry
        // is pushed only when both lists hold items.
        if(list.undoActions.Count == 0)
        {
            return;
        }
        if (list.redoActions.Count == 0)
        {
            return;
        }
        // When 1000 entries are already stored the oldest is dropped first, so the list never
        // grows past 1000.
        if (editorContext.undos.Count == 1000)
            editorContext.undos.RemoveFirst();
        editorContext.undos.AddLast(list);
        // A new edit empties the redo history, so edits undone before it can no longer be redone.
        editorContext.redos.Clear();
    }

    // Used to redo any color changes from the last pet skin edit action
    public void redo(){
        // Requires redos to hold at least one entry: LinkedList.Last is null on an empty list and
        // reading Value would throw. The entry moves back onto undos so it can be undone again.
        TexturePixelActionList list = editorContext.redos.Last.Value;
        editorContext.undos.AddLast (list);
        editorContext.redos.RemoveLast ();
        Texture2D tex = spriteRenderer.sprite.texture;
        foreach (TexturePixelAction act in list.redoActions) {
            // Only pixels whose current alpha is above 0.2 are rewritten; more transparent pixels
            // keep their present color.
            if(tex.GetPixel (act.x, act.y).a > 0.2)
            {
                tex.SetPixel (act.x, act.y, act.c);
            }
        }
        // SetPixel changes only the CPU copy of the texture; Apply uploads all the changes in one
        // call.
        tex.Apply ();
    }

    // Used to undo any color changes from the last pet skin edit action
    public void undo(){
        // Requires undos to be non-empty, for the same reason as in redo. The entry moves to redos
        // before its old colors are written, so a following redo can replay it.
        TexturePixelActionList list = editorContext.undos.Last.Value;

        Debug.Log("ToolHelper::before undo undos.Count: " + editorContext.undos.Count);
        Debug.Log("ToolHelper::before undo redos.Count: " + editorContext.redos.Count);

        editorContext.redos.AddLast (list);
        editorContext.undos.RemoveLast ();

        Debug.Log("ToolHelper::undo undos.Count: " + editorContext.undos.Count);
        Debug.Log("ToolHelper::undo redos.Count: " + editorContext.redos.Count);

        Texture2D tex = spriteRenderer.sprite.texture;
        // Writes the colors stored before the edit, in the reversed order stopRecord left them.
        foreach (TexturePixelAction act in list.undoActions) {
            if(tex.GetPixel (act.x, act.y).a > 0.2)
            {
                tex.SetPixel (act.x, act.y, act.c);
            }
        }
        tex.Apply ();
    }

    // Called when the player uses the drop color tool to pick a different color to the pet body
    public Color dropperColor(int idxX, int idxY) {
        Texture2D tex = spriteRenderer.sprite.texture;
        // Returns the raw pixel, alpha included, in the same texture coordinates the fill methods
        // use.
        return tex.GetPixel(idxX, idxY);
    }

    // Called when the player uses the pencil tool to fill in a color on the pet body
    public bool pencilFill(int idxX, int idxY, Color color, bool shadowOff) {
        Texture2D tex = spriteRenderer.sprite.texture;
        Color targetColor = tex.GetPixel(idxX, idxY);
        // The pixel 256 columns to the right is read as the shadow paired with the painted pixel.
        Color targetShadowColor = tex.GetPixel(idxX+256, idxY);

        // Checks if the pixel has a color, using the fill tool
        // If color's alpha is above 0.5, it has a color
        if (targetColor.a > 0.5) {
            // Sets pixel to true color
            tex.SetPixel(idxX, idxY, color);

            // Account for true color and shadow color
            Color newShadowColor = new Color(color.r, color.g, color.b, targetShadowColor.a);

            // Reads the pixel back and compares it with its old value, so painting a pixel with
            // the color it already has records nothing and returns false.
            Color storedColor = tex.GetPixel(idxX, idxY);
            if(targetColor != storedColor)
            {
                TexturePixelAction act1 = new TexturePixelAction();
                act1.x = idxX; act1.y = idxY; act1.c = targetColor;
                // Each change is stored as two actions on the same pixel: the old color for undo
                // and the new color for redo.
                recordedTexturePixelActionList.undoActions.Add(act1);

                TexturePixelAction act2 = new TexturePixelAction();
                act2.x = idxX; act2.y = idxY; act2.c = color;
                recordedTexturePixelActionList.redoActions.Add(act2);

                // If shadow is on, do the shadow color
                if (shadowOff && newShadowColor.a > 0.1 && newShadowColor.a < 0.8)
                {
                    // Runs only when shadowOff is true and the shadow alpha lies strictly between
                    // 0.1 and 0.8; the shadow keeps its own alpha and takes the new RGB, e.g. new
                    // color (1,0,0,1) over shadow alpha 0.4 gives (1,0,0,0.4).
                    tex.SetPixel(idxX + 256, idxY, newShadowColor);

                    TexturePixelAction act3 = new TexturePixelAction();
                    act3.x = idxX + 256; act3.y = idxY; act3.c = targetShadowColor;
                    recordedTexturePixelActionList.undoActions.Add(act3);

                    TexturePixelAction act4 = new TexturePixelAction();
                    act4.x = idxX + 256; act4.y = idxY; act4.c = newShadowColor;
                    recordedTexturePixelActionList.redoActions.Add(act4);
                }

                tex.Apply();
                // True means a pixel changed and was recorded; false covers pixels with alpha 0.5
                // or less and pixels that already had the color.
                return true;
            }
        }

        return false;
    }

    // Called when the player uses the pattern tool to fill in a color on the pet body
    public void patternFill(bool shadowOff) {
        Texture2D tex = spriteRenderer.sprite.texture;
        Texture2D patternTex = patternRenderer.sprite.texture;
        // 256 x 256 pixels for pet part
        for(int idxX = 0; idxX < 256; idxX++) {
            for(int idxY = 0; idxY < 256; idxY++) {
                // The pattern pixel at (x, y) is placed at (x, y + 256) on the pet texture and its
                // shadow at (x + 256, y + 256), so only the 256 by 256 block starting at row 256
                // changes; both alphas must be above 0.2.
                Color patColor = patternTex.GetPixel(idxX, idxY);
                Color targetColor = tex.GetPixel(idxX, idxY + 256);
                Color targetShadowColor = tex.GetPixel(idxX+256, idxY+256);
                // Checks if pixel has a color, using the fill tool
                if (targetColor.a > 0.2 && patColor.a > 0.2) {
                    // Sets pixel to true color
                    tex.SetPixel(idxX,idxY + 256, patColor);

                    // Account for true color and shadow color
                    Color newShadowColor = new Color(patColor.r, patColor.g, patColor.b, targetShadowColor.a);

                    // Every painted pixel is recorded, even one that already had the pattern
                    // color, unlike pencilFill.
                    TexturePixelAction act1 = new TexturePixelAction();
                    act1.x = idxX; act1.y = idxY + 256; act1.c = targetColor;
                    recordedTexturePixelActionList.undoActions.Add(act1);

                    TexturePixelAction act2 = new TexturePixelAction();
                    act2.x = idxX; act2.y = idxY + 256; act2.c = patColor;
                    recordedTexturePixelActionList.redoActions.Add(act2);

                    if (shadowOff && newShadowColor.a > 0.1 && newShadowColor.a < 0.8)
                    {
                        tex.SetPixel(idxX + 256, idxY + 256, newShadowColor);

                        TexturePixelAction act3 = new TexturePixelAction();
                        act3.x = idxX + 256; act3.y = idxY + 256; act3.c = targetShadowColor;
                        recordedTexturePixelActionList.undoActions.Add(act3);

                        TexturePixelAction act4 = new TexturePixelAction();
                        act4.x = idxX + 256; act4.y = idxY + 256; act4.c = newShadowColor;
                        recordedTexturePixelActionList.redoActions.Add(act4);
                    }

                }
            }
        }
        // One Apply after the whole 256 by 256 pass uploads all changes together.
        tex.Apply();
    }

    // Finds which body part variants match the pet texture and uploads their ids
    public void checkBodyPart(int petId) {
        Texture2D tex = spriteRenderer.sprite.texture;
        // The pet texture is compared with the sprite sheet in bodyPartRenderer, one body part at
        // a time.
        Texture2D patternTex = bodyPartRenderer.texture;

        string bod = "Ears";
        int j = 0;
        // Each id is a six-digit part prefix followed by the variant index padded to three digits;
        // with j = 0 the ears id starts as 001001000.
        string earData = "001001" + j.ToString("000");
        string eyeData = "001002" + j.ToString("000");
        string mouthData = "001003" + j.ToString("000");
        string headData = "001004" + j.ToString("000");
        string bodyData = "001005" + j.ToString("000");
        string tailData = "001006" + j.ToString("000");

        // This first value is rebuilt at pass 6 from whatever ids the scans leave, before it is
        // sent.
        string allpartids = earData + ";" + eyeData + ";" + mouthData + ";" + headData + ";" + bodyData + ";" + tailData;

        int idxXstart = 0;
        int idxXend = 0;
        int idxYstart = 0;
        int idxYend = 0;
        int startX = 0;
        int startY = 0;
        int match = 0;
        // Passes 0 to 5 each choose one body part to scan; pass 6 joins the six ids with
        // semicolons, sends them with UploadPetBody and ends the loop.
        for(int i = 0; i < 7; i ++)
        {
            if(i == 0)
            {
                bod = "Ears"; 
            }
            else if(i == 1)
            {
                bod = "Eyes";
            }
            else if(i == 2)
            {
                bod = "Mouth"; 
            }
            else if(i == 3)
            {
                bod = "Head";
            }
            else if(i == 4)
            {
                bod = "Body";
            }
            else if(i == 5)
            {
                bod = "Tail";
            }
            else if(i >= 6) {
                allpartids = earData + ";" + eyeData + ";" + mouthData + ";" + headData + ";" + bodyData + ";" + tailData;
                Debug.Log("allpartids:::: " + allpartids);
                // Example: ears matched on variant 3 and every other part on variant 0 give
                // 001001003;001002000;001003000;001004000;001005000;001006000.
                DBPetMgr.Instance.UploadPetBody(petId, allpartids);
                break;
            }
            j = 0;
            Debug.Log("TESTING BODYSECTION ::: " + i + ", bodyPart " + bod);

            // Tries 20 variants. j runs 0 to 18; on the 20th pass j is 19 and is reset to 0, so
            // variant 0 is tried twice and a part with no match ends with id 000.
            for(int x = 0; x < 20; x ++)
            {
                match = 0;
                if(j == 19){
                    j = 0;
                }
                Debug.Log("cycle is " + j + ", body is " + bod);

                if(bod == "Ears") //Ears
                {
                    // The id is set before comparing, so it always names the last variant tried.
                    earData = "001001" + j.ToString("000");
                    idxXstart = 2; idxXend = 76;
                    idxYstart = 376; idxYend = 420;
                    // Ears cover a 74 by 44 region at (2, 376) on the texture; variant j is read
                    // from column 232 and row 978 - 46j on the sheet, e.g. j = 2 gives row 886.
                    startX = 232; startY = 978 - (46*j);
                }
                else if(bod == "Eyes") //Eyes
                {
                    eyeData = "001002" + j.ToString("000");
                    idxXstart = 70; idxXend = 252;
                    idxYstart = 484; idxYend = 510;
                    // Eyes and Mouth rows step by 28 and are shifted down by 256, e.g. eyes
                    // variant 1 starts at row 484 - 28 - 256 = 200.
                    startX = 70; startY = 484 - (28*j) - 256;
                }
                else if(bod == "Mouth") //Mouth
                {
                    mouthData = "001003" + j.ToString("000");
                    idxXstart = 2; idxXend = 36;
                    idxYstart = 484; idxYend = 510;
                    startX = 2; startY = 484 - (28*j) - 256;
                }
                else if(bod == "Head") //Head
                {
                    headData = "001004" + j.ToString("000");
                    idxXstart = 2; idxXend = 68;
                    idxYstart = 422; idxYend = 482;
                    // Head, Body and Tail share texture rows 422 to 481 and step by 62 on the
                    // sheet, e.g. head variant 1 starts at row 900.
                    startX = 2; startY = 962 - (62*j);
                }
                else if(bod == "Body") //Body
                {
                    bodyData = "001005" + j.ToString("000");
                    idxXstart = 70; idxXend = 152;
                    idxYstart = 422; idxYend = 482;
                    startX = 70; startY = 962 - (62*j);
                }
                else if(bod == "Tail") //Tail
                {
                    tailData = "001006" + j.ToString("000");
                    idxXstart = 154; idxXend = 230;
                    idxYstart = 422; idxYend = 482;
                    startX = 154; startY = 962 - (62*j);
                }


                // Compares alpha only: both above 0.8 or both below 0.8 counts as agreement, and
                // one above while the other is below is a mismatch.
                for(int idxX = idxXstart; idxX < idxXend; idxX++) {
                    for(int idxY = idxYstart; idxY < idxYend; idxY ++) {
                        //Sprite Sheet

                        Color targetBodyPartColor = patternTex.GetPixel(startX + (idxX - idxXstart), startY + (idxY - idxYstart));
                        Color targetBabyColor = tex.GetPixel(idxX, idxY);

                        if ((targetBodyPartColor.a > 0.8 && targetBabyColor.a > 0.8) || (targetBodyPartColor.a < 0.8 && targetBabyColor.a < 0.8))
                        {
                            // A match is declared only when the region's last pixel, (idxXend - 1,
                            // idxYend - 1), is reached in agreement. An alpha of exactly 0.8 fits
                            // neither test, so if the last pixel has it the variant ends with
                            // match 0 and the next one is tried.
                            if(idxX == idxXend - 1 && idxY == idxYend - 1)
                            {
                                Debug.Log("match found! :: " + j + " " + bod +", idxX is " + idxX + ", endX is " + idxXend + ", idxY is +" + idxY + ", endY is " + idxYend);
                                match = 1;
                                break;
                            }
                        }
                        else if((targetBodyPartColor.a > 0.8 && targetBabyColor.a < 0.8) || (targetBodyPartColor.a < 0.8 && targetBabyColor.a > 0.8)) {
                            Debug.Log("not match part " + j + " " + bod + "idxX:" + idxX + " idxY:" + idxY);
                            Debug.Log("part not match x:" + (startX + (idxX - idxXstart)) + ", y:" + (startY + (idxY - idxYstart)));
                            // A single disagreeing pixel rejects this variant; match 2 ends both
                            // pixel loops and the search moves to the next j.
                            match = 2;
                            break;
                        }
                    }
                    if (match == 1)
                    {
                        Debug.Log("save match for " + bod + " #" + j);
                        break;
                    }
                    if (match == 2)
                    {
                        Debug.Log("no match found, break for " + bod + " #" + j);
                        break;
                    }
                }
                // A match stops the variant search and leaves this part's id on the matched j.
                if (match == 1)
                {
                    Debug.Log("FINISH save match for " + bod + " #" + j);
                    break;
                }

                j++;
            }
        }
    }

    /// <summary>
    /// Copies variant cycle of one body part from the sprite sheet onto the pet texture, using the
    /// regions of checkBodyPart plus Legs. An unknown name leaves every range at 0, so the pixel
    /// loop does nothing.
    /// </summary>
    public void changeBodyPart(string bodyPart, int cycle){
        Texture2D tex = spriteRenderer.sprite.texture;
        Texture2D patternTex = bodyPartRenderer.texture;
        int idxXstart = 0; int idxXend = 0; int idxYstart = 0; int idxYend = 0; int startX = 0; int startY = 0;
        if(bodyPart == "Ears") //Ears
        {
            idxXstart = 2; idxXend = 76;
            idxYstart = 376; idxYend = 420;
            startX = 232; startY = 978 - (46*cycle);
        }
        else if(bodyPart == "Head") //Head
        {
            idxXstart = 2; idxXend = 68;
            idxYstart = 422; idxYend = 482;
            // Example: Head with cycle 3 reads the sheet from row 962 - 186 = 776, a 66 by 60
            // block.
            startX = 2; startY = 962 - (62*cycle);

        }
        else if(bodyPart == "Tail") //Tail
        {
            idxXstart = 154; idxXend = 230;
            idxYstart = 422; idxYend = 482;
            startX = 154; startY = 962 - (62*cycle);

        }
        else if(bodyPart == "Body") //Body
        {
            idxXstart = 70; idxXend = 152;
            idxYstart = 422; idxYend = 482;
            startX = 70; startY = 962 - (62*cycle);
        }
        else if(bodyPart == "Legs") //Legs
        {
            idxXstart = 78; idxXend = 236;
            idxYstart = 364; idxYend = 420;
            // Legs appear only here: a 158 by 56 region at (78, 364) on the texture, read from
            // sheet column 308 and row 966 - 58 times cycle.
            startX = 308; startY = 966 - (58*cycle);
        }
        else if(bodyPart == "Eyes") //Eyes
        {
            idxXstart = 70; idxXend = 252;
            idxYstart = 484; idxYend = 510;
            startX = 70; startY = 484 - (28*cycle) - 256;
        }
        else if(bodyPart == "Mouth") //Mouth
        {
            idxXstart = 2; idxXend = 36;
            idxYstart = 484; idxYend = 510;
            startX = 2; startY = 484 - (28*cycle) - 256;
        }

        for(int idxX = idxXstart; idxX < idxXend; idxX++) {
            for(int idxY = idxYstart; idxY < idxYend; idxY ++) {
                //Sprite Sheet
                Color targetBodyPartColor = patternTex.GetPixel(startX + (idxX - idxXstart), startY + (idxY - idxYstart));
                Color targetBabyColor = tex.GetPixel(idxX, idxY);
                // Where both pixels are opaque (alpha above 0.8) and the sheet pixel is pure
                // white, the pet keeps its own pixel; every other pixel, transparent ones
                // included, is overwritten with the sheet pixel.
                if ((targetBodyPartColor.a > 0.8 && targetBabyColor.a > 0.8) && (targetBodyPartColor.r >= 1f && targetBodyPartColor.g >= 1f && targetBodyPartColor.b >= 1f)){
                    continue;}
                tex.SetPixel(idxX, idxY, targetBodyPartColor);
            }
        }

        // Copies the block 512 columns to the right on the sheet into the texture 256 columns to
        // the right of the region, the column the paint tools treat as shadow; its size equals the
        // region's, e.g. 66 by 60 for Head.
        var block = patternTex.GetPixels(startX + 512, startY, idxXend - idxXstart, idxYend - idxYstart);
        tex.SetPixels(idxXstart + 256, idxYstart, idxXend - idxXstart, idxYend - idxYstart, block);
        // One Apply uploads both the per-pixel changes and the block copy.
        tex.Apply();
    }

    /// <summary>
    /// Fills with color either over the whole block at columns 0 to 255 and rows 256 to 511, or,
    /// when isZoomed is true, only the connected area around (x, y) inside the bod rectangle.
    /// Nothing happens if the clicked pixel already has the color.
    /// </summary>
    public void smartFill(int x, int y, Color color, bool isZoomed, bool shadowOff, int bodX, int bodY, int bodW, int bodH) {

        Texture2D tex = spriteRenderer.sprite.texture;

        // Two rectangles, inclusive on every side, are skipped in the unzoomed pass: columns 196
        // to 237 and 38 to 68, both on rows 484 to 510.
        int headX = 196; int headW = 237; int headY = 484; int headH = 510;
        int eyeX = 38; int eyeW = 68; int eyeY = 484; int eyeH = 510;
        int startX = 0; int startY = 0; int endX = 256; int endY = 256;
        Color origColor = tex.GetPixel(x, y);
        if(!isZoomed && origColor != color) {

            for(int idxX = startX; idxX < endX; idxX++) {
                // idxY starts at endX (256) and stops before endY + 256 (512), so rows 256 to 511
                // are scanned.
                for(int idxY = endX; idxY < endY + 256; idxY++) {
                    if(idxX >= headX && idxX <= headW && idxY >= headY && idxY <= headH)
                    {
                        continue;
                    }
                    if(idxX >= eyeX && idxX <= eyeW && idxY >= eyeY && idxY <= eyeH)
                    {
                        continue;
                    }
                    Color targetColor = tex.GetPixel(idxX,idxY);
                    Color targetShadowColor = tex.GetPixel(idxX + 256, idxY);
                    // If the body color is found in the current search index, it updates the pixels with the new color
                    // when the pixel also does not equal to the target character color
                    if (targetColor.a >= 0.5f && targetColor == origColor && targetColor != color) {
                       // Replaces every pixel with alpha at least 0.5 that exactly equals the
                       // clicked color, whether or not it touches the clicked pixel.
                       tex.SetPixel(idxX, idxY, color);

                        Color newShadowColor = new Color(color.r, color.g, color.b, targetShadowColor.a);

                        TexturePixelAction act1 = new TexturePixelAction();
                        act1.x = idxX; act1.y = idxY; act1.c = origColor;
                        recordedTexturePixelActionList.undoActions.Add(act1);

                        TexturePixelAction act2 = new TexturePixelAction();
                        act2.x = idxX; act2.y = idxY; act2.c = color;
                        recordedTexturePixelActionList.redoActions.Add(act2);

                        // The shadow changes only when shadowOff is true and its current alpha is
                        // strictly between 0.1 and 0.8.
                        if (shadowOff && targetShadowColor.a > 0.1 && targetShadowColor.a < 0.8)
                        {
                            tex.SetPixel(idxX + 256, idxY, newShadowColor);

                            TexturePixelAction act3 = new TexturePixelAction();
                            act3.x = idxX + 256; act3.y = idxY; act3.c = targetShadowColor;
                            recordedTexturePixelActionList.undoActions.Add(act3);

                            TexturePixelAction act4 = new TexturePixelAction();
                            act4.x = idxX + 256; act4.y = idxY; act4.c = newShadowColor;
                            recordedTexturePixelActionList.redoActions.Add(act4);
                        }
                    }
                }
            }
            tex.Apply();
        } else if(isZoomed && origColor != color) {
            // Zoomed mode starts the recursive fill at the clicked pixel, with its color as the
            // one to replace.
            this.smartFillImpl(shadowOff, x, y, color, origColor, tex, bodX, bodY, bodW, bodH);
            }
        }

        // The implementation of smart filling
    private void smartFillImpl(bool shadowOff, int idxX, int idxY, Color color, Color targetColor, Texture2D tex, int bodX, int bodY, int bodW, int bodH) {
       // Only runs when the array is not out of bounds and is within the pet body boundary
       if (idxX > bodX && idxY > bodY && idxX < (bodX + bodW) && idxY < (bodY + bodH) && color != targetColor) {
            // targetColor is always the first clicked color, passed on unchanged by every
            // recursive call. The bounds test is strict: with bodX 10 and bodW 20, only columns 11
            // to 29 can change.
            Color origColor = targetColor;
            Color targetShadowColor = tex.GetPixel(idxX + 256, idxY);
            // If the body color is found in the current search index, it updates the pixels with the new color
            // when the pixel also does not equal to the target character color
            if (origColor != color && origColor.a > 0.5f) {
                // A start pixel with alpha 0.5 or less is left alone and the fill stops there.
                tex.SetPixel(idxX, idxY, color);

                Color newShadowColor = new Color(color.r, color.g, color.b, targetShadowColor.a);

                TexturePixelAction act1 = new TexturePixelAction();
                act1.x = idxX; act1.y = idxY; act1.c = origColor;
                recordedTexturePixelActionList.undoActions.Add(act1);

                TexturePixelAction act2 = new TexturePixelAction();
                act2.x = idxX; act2.y = idxY; act2.c = color;
                recordedTexturePixelActionList.redoActions.Add(act2);

                if (shadowOff && targetShadowColor.a > 0.1 && targetShadowColor.a < 0.8)
                {
                    tex.SetPixel(idxX + 256, idxY, newShadowColor);

                    TexturePixelAction act3 = new TexturePixelAction();
                    act3.x = idxX + 256; act3.y = idxY; act3.c = targetShadowColor;
                    recordedTexturePixelActionList.undoActions.Add(act3);

                    TexturePixelAction act4 = new TexturePixelAction();
                    act4.x = idxX + 256; act4.y = idxY; act4.c = newShadowColor;
                    recordedTexturePixelActionList.redoActions.Add(act4);
                }

                // Apply runs once for each filled pixel rather than once per fill.
                tex.Apply();

                // Checks one pixel to the right to see if it matches the target color
                targetColor = tex.GetPixel(idxX + 1, idxY);
                // A filled pixel now holds color, which differs from origColor, so it fails this
                // test and is never filled twice; neighbours are visited right, left, up, then
                // down, depth first.
                if (targetColor == origColor) {
                    this.smartFillImpl(shadowOff, idxX + 1, idxY, color, origColor, tex, bodX, bodY, bodW, bodH);
                }

                // Checks one pixel to the left to see if it matches the target color
                targetColor = tex.GetPixel(idxX - 1, idxY);
                if (targetColor == origColor) {
                    this.smartFillImpl(shadowOff, idxX - 1, idxY, color, origColor, tex, bodX, bodY, bodW, bodH);
                }

                // Checks one pixel above to see if it matches the target color
                targetColor = tex.GetPixel(idxX, idxY + 1);
                if (targetColor == origColor) {
                    this.smartFillImpl(shadowOff, idxX, idxY + 1, color, origColor, tex, bodX, bodY, bodW, bodH);
                }

                // Checks one pixel below to see if it matches the target color
                targetColor = tex.GetPixel(idxX, idxY - 1);
                if (targetColor == origColor) {
                    this.smartFillImpl(shadowOff, idxX, idxY - 1, color, origColor, tex, bodX, bodY, bodW, bodH);
                }
            }
        }
    }


    // Called when the player uses the quick fill tool to fill in a color on the pet body
    public void quickFill(string bodyPart, Color color)
    {
        Texture2D tex = spriteRenderer.sprite.texture;
        // doQuickFill only sets and records pixels; this wrapper applies them once.
        doQuickFill(bodyPart, color, tex);
        tex.Apply();
    }

    /// <summary>
    /// Recolors a whole section chosen by bodyPart: Body, Eyes, ShadowOff or ShadowOn; any other
    /// name changes nothing. Pixels are only recorded here, so the edit joins the undo list through
    /// startRecord and stopRecord.
    /// </summary>
    private void doQuickFill(string bodyPart, Color color, Texture2D tex)
    {
        // body section, head
        int bodyX = 196; int bodyW = 254; int bodyY = 484; int bodyH = 510;
        // eyes section
        int eyeX = 238; int eyeW = 254; int eyeY = 484; int eyeH = 510;
        // endX also serves as the first row in the Body pass, so Body covers columns 0 to 255 and
        // rows 256 to 511.
        int startX = 0; int startY = 0; int endX = 256; int endY = 256;
        if (bodyPart == "Body")
        {
            for (int idxX = startX; idxX < endX; idxX++)
            {
                for (int idxY = endX; idxY < endY + 256; idxY++)
                {
                    // Skips columns 196 to 254 on rows 484 to 510, inclusive.
                    if (idxX >= bodyX && idxX <= bodyW && idxY >= bodyY && idxY <= bodyH)
                    {
                        continue;
                    }

                    // Every pixel with alpha at least 0.5 is recolored, not only pixels of one
                    // color.
                    if (tex.GetPixel(idxX, idxY).a >= 0.5f)
                    {
                        Color oldColor = tex.GetPixel(idxX, idxY);
                        // Channels are cut to whole steps of 1/255 before being stored; e.g. 0.5
                        // becomes 127 and is stored back as about 0.498.
                        int oldColorR = (int)(oldColor.r * 255f);
                        int oldColorG = (int)(oldColor.g * 255f);
                        int oldColorB = (int)(oldColor.b * 255f);

                        int newColorR = (int)(color.r * 255f);
                        int newColorG = (int)(color.g * 255f);
                        int newColorB = (int)(color.b * 255f);

                        tex.SetPixel(idxX, idxY, color);


                        TexturePixelAction act1 = new TexturePixelAction();
                        // The three-argument Color constructor sets alpha to 1, so undo and redo
                        // write these pixels fully opaque, whatever alpha they had.
                        act1.x = idxX; act1.y = idxY; act1.c = new Color(oldColorR / 255f, oldColorG / 255f, oldColorB / 255f);
                        recordedTexturePixelActionList.undoActions.Add(act1);

                        TexturePixelAction act2 = new TexturePixelAction();
                        act2.x = idxX; act2.y = idxY; act2.c = new Color(newColorR/ 255f, newColorG/ 255f, newColorB/ 255f);
                        recordedTexturePixelActionList.redoActions.Add(act2);
                    }
                }
            }
        }
        else if (bodyPart == "Eyes")
        {
            // Eyes covers columns 238 to 253 and rows 484 to 509, end bounds excluded.
            for (int idxX = eyeX; idxX < eyeW; idxX++)
            {
                for (int idxY = eyeY; idxY < eyeH; idxY++)
                {
                    if (tex.GetPixel(idxX, idxY).a >= 0.5f)
                    {
                        Color oldColor = tex.GetPixel(idxX, idxY);
                        int oldColorR = (int)(oldColor.r * 255f);
                        int oldColorG = (int)(oldColor.g * 255f);
                        int oldColorB = (int)(oldColor.b * 255f);

                        Debug.Log("attempt2 eyes at " + idxX + ", " + idxY + " with oldColoR " + oldColorR + ", G" + oldColorG + ", B" + oldColorB);

                        int newColorR = (int)(color.r * 255f);
                        int newColorG = (int)(color.g * 255f);
                        int newColorB = (int)(color.b * 255f);

                        tex.SetPixel(idxX, idxY, color);

                        TexturePixelAction act1 = new TexturePixelAction();
                        act1.x = idxX; act1.y = idxY; act1.c = new Color(oldColorR / 255f, oldColorG / 255f, oldColorB / 255f);
                        recordedTexturePixelActionList.undoActions.Add(act1);

                        TexturePixelAction act2 = new TexturePixelAction();
                        act2.x = idxX; act2.y = idxY; act2.c = new Color(newColorR / 255f, newColorG / 255f, newColorB / 255f);
                        recordedTexturePixelActionList.redoActions.Add(act2);
                    }
                }
            }

        }
        else if (bodyPart == "ShadowOff")
        {
            // Works on the shadow block, columns and rows 256 to 511.
            startX = 256; startY = 256; endX = 512; endY = 512;
            // 256 x 256 pixels for tails, heads, body, ear and whole body
            for (int idxX = startX; idxX < endX; idxX++)
            {
                for (int idxY = startY; idxY < endY; idxY++)
                {
                    Color targetColor = tex.GetPixel(idxX, idxY);
                    // color is replaced for each pixel with the pixel 256 columns to the left, so
                    // each shadow pixel takes its paired color's RGB.
                    color = tex.GetPixel(idxX - 256, idxY);
                    // Checks if pixel has a color, using the fill tool
                    if (targetColor.a >= 0.2 && targetColor.a < 0.8)
                    {
                        // Only pixels with alpha from 0.2 up to but not including 0.8 change, each
                        // to alpha 0.4; e.g. a paired color (0.2,0.6,1,1) is written as
                        // (0.2,0.6,1,0.4).
                        Color oldColor = tex.GetPixel(idxX, idxY);
                        int oldColorR = (int)(oldColor.r * 255f);
                        int oldColorG = (int)(oldColor.g * 255f);
                        int oldColorB = (int)(oldColor.b * 255f);
                        int oldColorA = (int)(oldColor.a * 255f);

                        targetColor.a = 0.4f;
                        color.a = targetColor.a;
                        int newColorR = (int)(color.r * 255f);
                        int newColorG = (int)(color.g * 255f);
                        int newColorB = (int)(color.b * 255f);
                        int newColorA = (int)(color.a * 255f);
                        tex.SetPixel(idxX, idxY, color);

                        TexturePixelAction act1 = new TexturePixelAction();
                        // Unlike the Body pass, alpha is kept here, cut to 1/255 steps like the
                        // other channels.
                        act1.x = idxX; act1.y = idxY; act1.c = new Color(oldColorR / 255f, oldColorG / 255f, oldColorB / 255f, oldColorA / 255f);
                        recordedTexturePixelActionList.undoActions.Add(act1);

                        TexturePixelAction act2 = new TexturePixelAction();
                        act2.x = idxX; act2.y = idxY; act2.c = new Color(newColorR / 255f, newColorG / 255f, newColorB / 255f, newColorA / 255f);
                        recordedTexturePixelActionList.redoActions.Add(act2);
                    }
                }
            }
        }

        else if (bodyPart == "ShadowOn")
        {
            // Pixels with alpha from 0.2 up to but not including 1 are set to the passed color
            // with alpha 0.4; color is a struct copy, so the caller's value stays unchanged.
            startX = 256; startY = 256; endX = 512; endY = 512;
            // 256 x 256 pixels for tails, heads, body, ear and whole body
            for (int idxX = startX; idxX < endX; idxX++)
            {
                for (int idxY = startY; idxY < endY; idxY++)
                {
                    Color targetColor = tex.GetPixel(idxX, idxY);
                    // Checks if pixel has a color, using the fill tool
                    if (targetColor.a >= 0.2 && targetColor.a < 1)
                    {
                        Color oldColor = tex.GetPixel(idxX, idxY);
                        targetColor.a = 0.4f;
                        color.a = targetColor.a;

                        tex.SetPixel(idxX, idxY, color);

                        TexturePixelAction act1 = new TexturePixelAction();
                        // Old and new colors are recorded unrounded here.
                        act1.x = idxX; act1.y = idxY; act1.c = oldColor;
                        recordedTexturePixelActionList.undoActions.Add(act1);

                        TexturePixelAction act2 = new TexturePixelAction();
                        act2.x = idxX; act2.y = idxY; act2.c = color;
                        recordedTexturePixelActionList.redoActions.Add(act2);
                    }
                }
            }

        }
    }
}
