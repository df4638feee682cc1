/*
 * Reveals TextMeshPro text one character at a time by raising vertex alpha, with optional <fast>,
 * <slow>, <slowText> and <shake> markers. RunAnimation and RunAnimationForDocument stop any
 * running reveal, call PrepareText to strip the markers and record their positions, then start a
 * coroutine that fades in a moving window of characters. Each reveal coroutine ends by calling
 * Skip, which callers can also use to jump to the end: it restores the original color, leaves the
 * full text shown and fires AfterAnimation. ShakeText runs alongside a reveal and jitters the
 * characters between the shake markers for about a second.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;

public class FadingText : MonoBehaviour
{
    private TMP_Text m_TextComponent;
    private UnityEngine.Coroutine anim;
    /// <summary>
    /// The alpha gain per step is 255 / spread, at least 1. A spread of 10 adds 25 per step, so a
    /// character needs 11 steps (25 × 10 = 250, then clamped to 255) and about ten characters fade
    /// at once.
    /// </summary>
    public int RolloverCharacterSpread = 10;

    /// <summary>
    /// These are marker positions in the tag-free text. A missing marker gives -1 for both start
    /// and end, which makes every range test false.
    /// </summary>
    private int fastIndex = int.MaxValue;
    private int slowIndex = int.MaxValue;
    private int slowTextIndex = int.MaxValue;
    private int shakeIndex = int.MaxValue;

    /// <summary>
    /// Counts reveal passes inside the fast range. It is not reset between runs, so its phase
    /// carries over.
    /// </summary>
    private int fastCounter;

    private UnityEngine.Coroutine shake;

    /// <summary>
    /// Skip calls this, so it fires both when a reveal ends on its own and when one is cut short.
    /// </summary>
    public Action AfterAnimation;
    public bool isInAnimation = false;

    private void Awake()
    {
        m_TextComponent = GetComponent<TMP_Text>();
        // Keeps the color with its original alpha; the reveals zero the alpha and Skip puts this
        // color back.
        endColor = m_TextComponent.color;
    }

    void OnDisable()
    {
        isInAnimation = false;
    }

    public void RunAnimation()
    {
        if (anim != null)
        {
            StopCoroutine(anim);
        }

        PrepareText();

        anim = StartCoroutine(AnimateVertexColors());
    }
    
    /// <summary>
    /// These multicast callbacks run once, when AnimateVertexColors finishes on its own, and are
    /// then cleared. Skip and AnimateForDocument do not run them.
    /// </summary>
    private Action onFinishAction;

    
    public void AddOnFinishAction(Action onFinish)
    {
        onFinishAction += onFinish;
    }

    public void RunAnimationForDocument(int howSlow)
    {
        if (anim != null)
        {
            StopCoroutine(anim);
        }

        PrepareText();
        anim = StartCoroutine(AnimateForDocument(howSlow));
    }

    public void TurnOff()
    {
        // Hides the text by zeroing the color's alpha, and stops the shake.
        m_TextComponent.color =
            new Color(m_TextComponent.color.r, m_TextComponent.color.g, m_TextComponent.color.b, 0);
        m_TextComponent.ForceMeshUpdate();
        if (shake != null)
        {
            StopCoroutine(shake);
        }
    }

    int endFastIndex;
    int endSlowIndex;
    int endSlowTextIndex;
    int endShakeIndex;
    string preparedText;

    /// <summary>
    /// Both reveal coroutines end here. When the text holds no more markers, the PrepareText call
    /// leaves the shown text as it is.
    /// </summary>
    public void Skip()
    {
        if (anim != null)
        {
            StopCoroutine(anim);
        }


        m_TextComponent.color = endColor;

        PrepareText();

        m_TextComponent.ForceMeshUpdate();
        isInAnimation = false;
        AfterAnimation?.Invoke();
    }

    /// <summary>
    /// Works in two passes. The first strips only the first occurrence of each marker from the
    /// shown text, in a fixed order. The second removes every tag, front to back, from a copy of
    /// the original text and re-reads the marker positions as it goes. The final indices therefore
    /// count only visible characters, matching TextMeshPro's character indices, where rich-text
    /// tags take no place.
    /// </summary>
    void PrepareText()
    {
        preparedText = m_TextComponent.text;

        fastIndex = m_TextComponent.text.IndexOf("<fast>");
        if (fastIndex != (-1))
        {
            m_TextComponent.text = m_TextComponent.text.Remove(fastIndex, 6);
        }

        endFastIndex = m_TextComponent.text.IndexOf("</fast>");
        if (endFastIndex != (-1))
        {
            m_TextComponent.text = m_TextComponent.text.Remove(endFastIndex, 7);
        }

        slowIndex = m_TextComponent.text.IndexOf("<slow>");
        if (slowIndex != (-1))
        {
            m_TextComponent.text = m_TextComponent.text.Remove(slowIndex, 6);
        }

        endSlowIndex = m_TextComponent.text.IndexOf("</slow>");
        if (endSlowIndex != (-1))
        {
            m_TextComponent.text = m_TextComponent.text.Remove(endSlowIndex, 7);
        }

        slowTextIndex = m_TextComponent.text.IndexOf("<slowText>");
        if (slowTextIndex != (-1))
        {
            m_TextComponent.text = m_TextComponent.text.Remove(slowTextIndex, 10);
        }

        endSlowTextIndex = m_TextComponent.text.IndexOf("</slowText>");
        if (endSlowTextIndex != (-1))
        {
            m_TextComponent.text = m_TextComponent.text.Remove(endSlowTextIndex, 11);
        }

        shakeIndex = m_TextComponent.text.IndexOf("<shake>");
        if (shakeIndex != (-1))
        {
            m_TextComponent.text = m_TextComponent.text.Remove(shakeIndex, 7);
        }

        endShakeIndex = m_TextComponent.text.IndexOf("</shake>");
        if (endShakeIndex != (-1))
        {
            m_TextComponent.text = m_TextComponent.text.Remove(endShakeIndex, 8);
        }
        
        // Worked example with "<b>Hi</b> <shake>you</shake>". The loop first removes "<b>" and
        // "</b>", then finds "<shake>" at 3 and "</shake>" at 13 in "Hi <shake>you</shake>", then
        // "</shake>" at 6 in "Hi you</shake>". That leaves shakeIndex 3 and endShakeIndex 6, the
        // span of "you". The loop stops when no closing tag remains or when '>' comes before '<'.
        while (preparedText.Contains("</"))
        {
            var tagStart = preparedText.IndexOf("<");
            var tagEnd = preparedText.IndexOf(">");
            if (tagStart < tagEnd && tagStart != (-1))
            {
                if (preparedText.Substring(tagStart, tagEnd - tagStart).Contains("fast") || preparedText.Substring(tagStart, tagEnd - tagStart).Contains("slow") || preparedText.Substring(tagStart, tagEnd - tagStart).Contains("shake"))
                {
                    if (preparedText.Contains("<fast>"))
                        fastIndex = preparedText.IndexOf("<fast>");
                    if (preparedText.Contains("</fast>"))
                        endFastIndex = preparedText.IndexOf("</fast>");
                    if (preparedText.Contains("<slow>"))
                        slowIndex = preparedText.IndexOf("<slow>");
                    if (preparedText.Contains("</slow>"))
                        endSlowIndex = preparedText.IndexOf("</slow>");

                    if (preparedText.Contains("<slowText>"))
                        slowTextIndex = preparedText.IndexOf("<slowText>");
                    if (preparedText.Contains("</slowText>"))
                        endSlowTextIndex = preparedText.IndexOf("</slowText>");

                    if (preparedText.Contains("<shake>"))
                        shakeIndex = preparedText.IndexOf("<shake>");
                    if (preparedText.Contains("</shake>"))
                        endShakeIndex = preparedText.IndexOf("</shake>");
                }

                preparedText = preparedText.Remove(tagStart, tagEnd - tagStart + 1);
            }
            else break;
        }
    }

    Color endColor;

    /// <summary>
    /// startingCharacterRange marks the start of the fading window and currentCharacter its newest
    /// character, which moves forward one per pass. Each pass adds fadeSteps to every visible
    /// character in between.
    /// </summary>
    IEnumerator AnimateVertexColors()
    {
        isInAnimation = true;

        m_TextComponent.color =
            new Color(m_TextComponent.color.r, m_TextComponent.color.g, m_TextComponent.color.b, 0);
        m_TextComponent.ForceMeshUpdate();
        TMP_TextInfo textInfo = m_TextComponent.textInfo;

        int currentCharacter = 0;
        int startingCharacterRange = currentCharacter;
        bool isRangeMax = false;
        bool shouldWait = false;

        // These are the extra frames waited after each pass inside the slow and slowText ranges.
        int howSlowShouldBe = 15;
        int slowCounter = 0;
        bool isSlow = false;

        int howSlowShouldBeText = 3;
        int slowTextCounter = 0;
        bool isSlowText = false;

        if (shake != null)
        {
            StopCoroutine(shake);
        }

        // The shake coroutine starts at once and does not follow the reveal's pace.
        shake = StartCoroutine(ShakeText(shakeIndex, endShakeIndex));

        while (!isRangeMax)
        {
            int characterCount = textInfo.characterCount;
            int invisibleSignsCounter = 0;

            isSlow = false;
            isSlowText = false;
            
            // Inside the fast range, shouldWait is recomputed each pass and is true only every
            // fifth pass, so about five characters start per frame. Elsewhere it alternates below,
            // yielding every second pass. The test uses the window start, not the newest
            // character.
            if (startingCharacterRange > fastIndex && startingCharacterRange < endFastIndex)
            {
                shouldWait = fastCounter % 5 == 0;
                fastCounter++;
            }

            byte fadeSteps = (byte) Mathf.Max(1, 255 / RolloverCharacterSpread);
            // The range begins one character before the marker. fadeSteps 255 makes each character
            // opaque in a single pass, followed by 15 frames of waiting for slow or 3 for
            // slowText.
            if (currentCharacter >= slowIndex - 1 && currentCharacter < endSlowIndex)
            {
                isSlow = true;
                fadeSteps = byte.MaxValue;
            }
            
            if (currentCharacter >= slowTextIndex - 1 && currentCharacter < endSlowTextIndex)
            {
                isSlowText = true;
                fadeSteps = byte.MaxValue;
            }

            for (int i = startingCharacterRange; i < currentCharacter + 1; i++)
            {
                // Invisible characters such as spaces have no quad to fade, so they are skipped
                // but still counted.
                if (textInfo.characterInfo[i].isVisible == false)
                {
                    invisibleSignsCounter++;
                    // Invisible characters left at the end (a text ending in a space or newline, or
                    // an empty text) would otherwise never reach the end condition.
                    if (invisibleSignsCounter >= characterCount - startingCharacterRange)
                    {
                        isRangeMax = true;
                    }

                    continue;
                }

                int materialIndex = textInfo.characterInfo[i].materialReferenceIndex;
                Color32[] newVertexColors = textInfo.meshInfo[materialIndex].colors32;

                int vertexIndex = textInfo.characterInfo[i].vertexIndex;

                // Each character is a quad of four vertices sharing one alpha. The sum is clamped
                // so the byte never wraps past 255.
                byte alpha = (byte) Mathf.Clamp(newVertexColors[vertexIndex + 0].a + fadeSteps, 0, 255);
                newVertexColors[vertexIndex + 0].a = alpha;
                newVertexColors[vertexIndex + 1].a = alpha;
                newVertexColors[vertexIndex + 2].a = alpha;
                newVertexColors[vertexIndex + 3].a = alpha;

                // A character at full alpha moves the window start forward; reaching the character
                // count ends the reveal.
                if (alpha == 255)
                {
                    startingCharacterRange += 1;

                    if (startingCharacterRange == characterCount)
                    {
                        isRangeMax = true;
                    }
                }
            }

            // Pushes only the changed vertex colors to the mesh, without rebuilding geometry.
            m_TextComponent.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);

            // currentCharacter stops at the last index, so later passes only finish fading the
            // rest of the window.
            if ((currentCharacter + 1) < characterCount)
            {
                currentCharacter += 1;
            }

            if (shouldWait)
            {
                yield return null;
            }

            shouldWait = !shouldWait;

            if (isSlow)
            {
                slowCounter = 0;
                while (slowCounter < howSlowShouldBe)
                {
                    slowCounter++;
                    yield return null;
                }
            }

            if (isSlowText)
            {
                slowTextCounter = 0;
                while (slowTextCounter < howSlowShouldBeText)
                {
                    slowTextCounter++;
                    yield return null;
                }
            }
        }

        // The one-shot callbacks run and are cleared before Skip restores the final state and
        // fires AfterAnimation.
        onFinishAction?.Invoke();
        onFinishAction = null;
        Skip();
    }

    /// <summary>
    /// This is the same reveal without slow markers. After every pass it waits howSlow frames, so 0
    /// adds no extra wait and 2 gives each pass at least two frames.
    /// </summary>
    IEnumerator AnimateForDocument(int howSlow)
    {
        isInAnimation = true;

        m_TextComponent.color =
            new Color(m_TextComponent.color.r, m_TextComponent.color.g, m_TextComponent.color.b, 0);
        m_TextComponent.ForceMeshUpdate();
        TMP_TextInfo textInfo = m_TextComponent.textInfo;

        int currentCharacter = 0;
        int startingCharacterRange = currentCharacter;
        bool isRangeMax = false;
        bool shouldWait = false;

        int slowCounter = 0;
        bool isSlow = true;

        if (shake != null)
        {
            StopCoroutine(shake);
        }

        shake = StartCoroutine(ShakeText(shakeIndex, endShakeIndex));

        while (!isRangeMax)
        {
            int characterCount = textInfo.characterCount;
            int invisibleSignsCounter = 0;

            if (startingCharacterRange > fastIndex && startingCharacterRange < endFastIndex)
            {
                shouldWait = fastCounter % 5 == 0;
                fastCounter++;
            }

            byte fadeSteps = (byte) Mathf.Max(1, 255 / RolloverCharacterSpread);
            for (int i = startingCharacterRange; i < currentCharacter + 1; i++)
            {
                if (textInfo.characterInfo[i].isVisible == false)
                {
                    invisibleSignsCounter++;
                    if (invisibleSignsCounter >= characterCount - startingCharacterRange)
                    {
                        isRangeMax = true;
                    }

                    continue;
                }

                int materialIndex = textInfo.characterInfo[i].materialReferenceIndex;
                Color32[] newVertexColors = textInfo.meshInfo[materialIndex].colors32;

                int vertexIndex = textInfo.characterInfo[i].vertexIndex;

                byte alpha = (byte) Mathf.Clamp(newVertexColors[vertexIndex + 0].a + fadeSteps, 0, 255);
                newVertexColors[vertexIndex + 0].a = alpha;
                newVertexColors[vertexIndex + 1].a = alpha;
                newVertexColors[vertexIndex + 2].a = alpha;
                newVertexColors[vertexIndex + 3].a = alpha;

                if (alpha == 255)
                {
                    startingCharacterRange += 1;

                    if (startingCharacterRange == characterCount)
                    {
                        isRangeMax = true;
                    }
                }
            }

            m_TextComponent.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);

            if ((currentCharacter + 1) < characterCount)
            {
                currentCharacter += 1;
            }

            if (shouldWait)
            {
                yield return null;
            }

            shouldWait = !shouldWait;

            if (isSlow)
            {
                slowCounter = 0;
                while (slowCounter < howSlow)
                {
                    slowCounter++;
                    yield return null;
                }
            }
        }

        Skip();
    }

    /// <summary>
    /// Runs while counter &lt; 1 / 0.03 ≈ 33.3, which is 34 rounds of 0.03 s each. Each round gives
    /// every visible character in [start, end) a fresh random offset of up to 1.5 units in x and y
    /// from its rest position; at the end the characters are put back. With no shake markers, start
    /// and end are -1, so nothing moves but the rounds are still waited through.
    /// </summary>
    public IEnumerator ShakeText(int start, int end)
    {
        float shakeAmount = 1.5f;
        m_TextComponent.ForceMeshUpdate();
        TMP_TextInfo textInfo = m_TextComponent.textInfo;

        Vector3[][] copyOfVertices = new Vector3[0][];

        bool hasTextChanged = true;
        // The rest positions are copied once here, so offsets never add up and the characters
        // return to them at the end.
        var cachedMeshInfo = textInfo.CopyMeshInfoVertexData();
        Vector3[] cachedVertexInfo = cachedMeshInfo[m_TextComponent.textInfo.characterInfo[0].materialReferenceIndex]
            .vertices;

        int counter = 0;
        float time = 1;
        float speed = .03f;
        while (counter < (time/speed))
        {
            for (int i = start; i < end; i++)
            {
                if (hasTextChanged)
                {
                    if (copyOfVertices.Length < textInfo.meshInfo.Length)
                    {
                        copyOfVertices = new Vector3[textInfo.meshInfo.Length][];
                    }

                    {
                        for (int j = 0; j < textInfo.meshInfo.Length; j++)
                        {
                            int length = textInfo.meshInfo[j].vertices.Length;

                            copyOfVertices[j] = new Vector3[length];
                        }
                    }

                    hasTextChanged = false;
                }


                if (!m_TextComponent.textInfo.characterInfo[i].isVisible)
                    continue;

                float randomX = UnityEngine.Random.Range(-shakeAmount, shakeAmount);
                float randomY = UnityEngine.Random.Range(-shakeAmount, shakeAmount);
                var offset = new Vector3(randomX, randomY);

                int materialIndex = m_TextComponent.textInfo.characterInfo[i].materialReferenceIndex;
                Vector3[] cachedCharVertices = cachedMeshInfo[materialIndex].vertices;

                int currentVertIndex = textInfo.characterInfo[i].vertexIndex;
                // Takes the current vertices of every mesh, replaces only this character's four,
                // then writes all of them back through UpdateGeometry.
                for (var index = 0; index < m_TextComponent.textInfo.meshInfo.Length; index++)
                {
                    copyOfVertices[index] = m_TextComponent.textInfo.meshInfo[index].mesh.vertices;
                }

                copyOfVertices[materialIndex][currentVertIndex] = cachedCharVertices[currentVertIndex] + offset;
                copyOfVertices[materialIndex][currentVertIndex + 1] = cachedCharVertices[currentVertIndex + 1] + offset;
                copyOfVertices[materialIndex][currentVertIndex + 2] = cachedCharVertices[currentVertIndex + 2] + offset;
                copyOfVertices[materialIndex][currentVertIndex + 3] = cachedCharVertices[currentVertIndex + 3] + offset;
                for (int index = 0; index < m_TextComponent.textInfo.meshInfo.Length; index++)
                {
                    m_TextComponent.textInfo.meshInfo[index].mesh.vertices = copyOfVertices[index];
                    m_TextComponent.UpdateGeometry(textInfo.meshInfo[index].mesh, index);
                }
            }

            counter++;
            yield return new WaitForSeconds(speed);
        }

        for (int i = start; i < end; i++)
        {
            int materialIndex = m_TextComponent.textInfo.characterInfo[i].materialReferenceIndex;

            int currentVertIndex = textInfo.characterInfo[i].vertexIndex;

            Vector3[] cachedCharVertices = cachedMeshInfo[materialIndex].vertices;

            copyOfVertices[materialIndex][currentVertIndex] = cachedCharVertices[currentVertIndex];
            copyOfVertices[materialIndex][currentVertIndex + 1] = cachedCharVertices[currentVertIndex + 1];
            copyOfVertices[materialIndex][currentVertIndex + 2] = cachedCharVertices[currentVertIndex + 2];
            copyOfVertices[materialIndex][currentVertIndex + 3] = cachedCharVertices[currentVertIndex + 3];


            for (int index = 0; index < m_TextComponent.textInfo.meshInfo.Length; index++)
            {
                m_TextComponent.textInfo.meshInfo[index].mesh.vertices = copyOfVertices[index];
                m_TextComponent.UpdateGeometry(textInfo.meshInfo[index].mesh, index);
            }
        }
    }
}
