/*
 * PlayMaker action that undoes one edit step through ToolHelper on the Image and EditorContext
 * taken from its GameObject fields. It then enables the undo and redo buttons only while their
 * stacks in EditorContext still hold entries, and ends with the success event.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Firebase;
using Firebase.Auth;
using Firebase.Database;
using Firebase.Unity.Editor;

using UnityEngine.UI;

[ActionCategory("Teltetra Firebase")]
public class UndoTool : FsmStateAction
{
    public FsmGameObject gameObjectWithEditorContext;
    public FsmGameObject gameObjectWithSpriteRenderer;
    public FsmGameObject gameObjectWithUndoButton;
    public FsmGameObject gameObjectWithRedoButton;

    public FsmEvent succeedEvent;
    public FsmEvent failureEvent;

    [UIHint(UIHint.Variable)]
    public FsmString errorMessage;

    [UIHint(UIHint.Variable)]
    public FsmInt errorCode;

    public override void OnEnter()
    {
        doUndoTool();
    }

    private void doUndoTool() {
        // get editor context
        EditorContext editorContext = gameObjectWithEditorContext.Value.GetComponent<EditorContext>();

        // get cells2Update
        Image cells2Update = gameObjectWithSpriteRenderer.Value.GetComponent<Image>();

        // call Undo
        ToolHelper toolHelper = new ToolHelper();
        // A new ToolHelper is built on each call, and both fields must be set before undo() runs.
        toolHelper.editorContext = editorContext;
        toolHelper.spriteRenderer = cells2Update;
        toolHelper.undo();

        // get undoButton
        Button undoButton = gameObjectWithUndoButton.Value.GetComponent<Button>();
        Button redoButton = gameObjectWithRedoButton.Value.GetComponent<Button>();

        // check undoes
        if (editorContext.undos.Count > 0)
        {
            undoButton.interactable = true;
        }
        else 
        {
            undoButton.interactable = false;
        }

        // check redoes
        if (editorContext.redos.Count > 0)
        {
            redoButton.interactable = true;
        }
        else
        {
            redoButton.interactable = false;
        }

        OnUndoToolSucceed();
    }

    private void OnUndoToolSucceed() {
        Debug.Log("UndoTool::OnUndoToolSucceed");
        Fsm.Event(succeedEvent);
    }

    private void OnFailure(string err) {
        Debug.Log("UndoTool::OnFailure: "+err);
    }

}
