/*
 * Shows one line of a conversation in a TextMeshPro box, optionally animating it in. Say writes
 * the text styled according to whether a speaker is given, then restarts the animation coroutine.
 * The coroutine picks out the characters that render with zero alpha and reveals them one after
 * another on a moving front, fading each from white to the text colour and moving it vertically.
 * BConversationLine spawns this block inside a block list and sets its first line.
 */
using TMPro;
using UnityEngine;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using System.Collections.Generic;
using System;

namespace Slipways.Main.Empires.Races.Views
{
  public class BlkConversationLine : MonoBehaviour, IFindableComponent
  {
    public TMP_Text textBox;
    public const string Reference = "conversation_line";
    public object ReferenceId => Reference;
    public float textSpeed = 50;

    public void Say(string speaker, string text)
    {
      if (string.IsNullOrEmpty(speaker))
      {
        // With no speaker the text uses the plain conversation style, preceded by a newline at a
        // third of the normal size; with a speaker it uses the hidden style.
        textBox.text = $"<size=33%>\n</size>{TextStyle.ConversationLine.Apply(text)}";
      }
      else
      {
        textBox.text = $"\n{TextStyle.HiddenConversation.Apply(text)}";
      }
      // Stopping first means a new line restarts the animation instead of running two at once.
      StopAllCoroutines();
      StartCoroutine(AnimateText(speaker, text));
    }

    public System.Collections.IEnumerator AnimateText(string speaker, string text)
    {
      // The mesh is rebuilt and the end of the frame awaited so that textInfo holds this text's
      // characters and vertex colours.
      textBox.ForceMeshUpdate();
      yield return new WaitForEndOfFrame();

      var info = textBox.textInfo;
      var affected = new List<int>();
      // Only characters whose first vertex has zero alpha are animated; visible characters are
      // left as they are.
      for (int i = 0; i < info.characterCount; i++)
      {
        var materialIndex = info.characterInfo[i].materialReferenceIndex;
        var verts = info.characterInfo[i].vertexIndex;
        var alpha = info.meshInfo[materialIndex].colors32[verts].a;
        if(alpha == 0)
        {
          affected.Add(i);
        }
      }

      // The original vertex positions are kept so that each frame's offset is applied to them and
      // does not pile up.
      var cachedMeshInfo = info.CopyMeshInfoVertexData();

      float front = 0;
      // The front advances by textSpeed characters per second. Character i starts fading at front
      // i+20 and is fully coloured at i+40, so the extra 50 lets the last one finish.
      while (front < affected.Count + 50) {
        front += UnityEngine.Time.deltaTime * textSpeed;
        for(int i = 0; i < affected.Count; i++)
        {
          // Example: for i = 5, front 25 gives 0, front 35 gives 0.5 and front 45 gives 1.
          var fade = Mathf.Clamp01((front - i - 20) * 0.05f);
          Color32 challengeColor = Color.clear;
          if (fade > 0)
          {
            challengeColor = Color.Lerp(Color.white, UIColors.Text, fade);
          }
          var charIndex = affected[i];
          var charInfo = info.characterInfo[charIndex];
          if (char.IsWhiteSpace(charInfo.character))
          {
            continue;
          }

          var materialIndex = charInfo.materialReferenceIndex;
          var verts = charInfo.vertexIndex;
          var colors32 = info.meshInfo[materialIndex].colors32;

          // Each character is a quad of four vertices.
          for (int j = 0; j < 4; j++)
          {
            colors32[verts + j] = challengeColor;
          }

          // Goes from 3.5 units down at front i+10 to 0 at i+20, then back to 3.5 units down from
          // i+30 on, where it stays.
          var offsetDown = Mathf.Abs(Mathf.Clamp01((front - i - 10) * 0.05f) - 0.5f) * Vector3.down * 7;
          var source = cachedMeshInfo[materialIndex].vertices;
          var dest = info.meshInfo[materialIndex].vertices;
          for (int j = 0; j < 4; j++)
          {
            dest[verts + j] = source[verts + j] + offsetDown;
          }
        }

        // The changed colours and positions are pushed to each material's mesh so the frame shows
        // them.
        textBox.UpdateVertexData();
        for (int i = 0; i < info.meshInfo.Length; i++)
        {
          var meshInfo = info.meshInfo[i];
          meshInfo.mesh.vertices = meshInfo.vertices;
          textBox.UpdateGeometry(meshInfo.mesh, i);
        }
        yield return null;
      }
    }
  }

  public class BConversationLine : IUIBlock
  {
    private string _speaker;
    private string _initialText;
    public BConversationLine(string speaker, string initialText)
    {
      _speaker = speaker;
      _initialText = initialText;
    }

    /// <summary>
    /// Spawns the block with no parent, shows the first line on it, then adds it to the list.
    /// </summary>
    public void AddTo(HVBlockList list)
    {
      var ui = Block.SpawnUI<BlkConversationLine>(null);
      ui.Say(_speaker, _initialText);
      list.Add(this, ui);
    }
  }


}
