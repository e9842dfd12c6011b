/*
 * Runs a step-by-step workflow for saving, running, closing or renaming a script. The steps are
 * picked for the given mode and queued in a fixed order, with Finish last. Each step either calls
 * Next to go on at once, or broadcasts a prompt and waits. The UI resumes the workflow by sending
 * NextMessage, or stops it with FinishMessage. SetTagMessage delivers a chosen name into m_tag
 * before the name check runs. The constructor does not start the workflow; the first Next call
 * runs the first step.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using FENLEVEL.DORVIVIO.DeveloperTool.ViewModels;
using FENLEVEL.DORVIVIO.Framework.DataModels;
using FENLEVEL.DORVIVIO.Framework.Logging;

namespace FENLEVEL.DORVIVIO.DeveloperTool.ViewModels
{
  public class ScriptFileIntegrityManager
  {
    public const string NextMessage = "ScriptFileIntegrityManager-Next";
    public const string FinishMessage = "ScriptFileIntegrityManager-Finish";
    public const string SetTagMessage = "ScriptFileIntegrityManager-SetTag";
    public const string PromptForTagMessage = "ScriptFileIntegrityManager-PromptForTag";
    public const string PromptToSaveMessage = "ScriptFileIntegrityManager-PromptToSave";
    public const string RequireSaveMessage = "ScriptFileIntegrityManager-RequireSave";
    public const string CloseMessage = "ScriptFileIntegrityManager-Close";

    private Queue<Action> m_states;
    private IScript m_file;
    private string m_tag;
    /// <summary>
    /// Chosen once in the constructor. TestDirty, TestSyntax and TestForTag use it to pick which
    /// message to send or which action to take.
    /// </summary>
    private Mode m_mode;

    public enum Mode
    {
      Run,
      Close,
      Save,
      SaveAs,
      Rename
    }

    public ScriptFileIntegrityManager(
      IScript file,
      Mode mode)
    {
      m_file = file;
      m_mode = mode;
      
      // List order is execution order. For example, Mode.Save queues TestSyntax, TestIfNew,
      // TestForTag, Save, Finish, and Mode.Rename queues PromptForTag, TestForTag, Finish.
      List<StateAction> actions = new List<StateAction>();
      actions.Add(new StateAction(TestDirty, Mode.Close, Mode.Run));
      actions.Add(new StateAction(TestSyntax, Mode.Close, Mode.Run, Mode.Save, Mode.SaveAs));
      actions.Add(new StateAction(TestIfNew, Mode.Close, Mode.Run, Mode.Save));
      actions.Add(new StateAction(PromptForTag, Mode.Rename, Mode.SaveAs));
      actions.Add(new StateAction(TestForTag, Mode.Close, Mode.Rename, Mode.Run, Mode.Save, Mode.SaveAs));
      actions.Add(new StateAction(Save, Mode.Close, Mode.Run, Mode.Save, Mode.SaveAs));
      actions.Add(new StateAction(Run, Mode.Run));
      actions.Add(new StateAction(Close, Mode.Close));

      m_states = new Queue<Action>();

      actions.Where(s => s.States.Contains(mode))
        .Select(s => s.Action)
        .ToList()
        .ForEach(s => m_states.Enqueue(s));

      m_states.Enqueue(Finish);

      App.Messenger.Register(NextMessage, Next);
      App.Messenger.Register(FinishMessage, Finish);
      App.Messenger.Register<string>(SetTagMessage, Set_m_tag);
    }

    public void Next()
    {
      // Dequeue throws if the queue is already empty.
      m_states.Dequeue()();
    }
    public void Finish()
    {
      // Removes every registration made by this manager, so later Next, Finish or SetTag
      // broadcasts no longer reach it.
      App.Messenger.UnregisterAll(this);
    }

    private void Set_m_tag(
      string tag)
    {
      m_tag = tag;
    }

    private void TestDirty()
    {
      if (m_file.IsDirty())
      {
        // When running, a dirty script must be saved. For other modes the user is only asked to
        // save; the reply decides whether Next or Finish follows.
        string message = m_mode == Mode.Run ? RequireSaveMessage : PromptToSaveMessage;
        App.Messenger.NotifyColleagues(message, m_file);
      }
      else if (m_mode == Mode.Close)
      {
        // A clean script is closed at once, skipping the syntax, tag and save steps.
        Close();
      }
      else
      {
        Next();
      }
    }

    private void TestSyntax()
    {
      if (m_file.CheckSyntax(false))
      {
        Next();
      }
      else
      {
        if (m_mode == Mode.Close)
        {
          Log.Instance.WriteWarning("Unable to save script due to syntax error");
        }

        Finish();
      }
    }

    private void TestIfNew()
    {
      if (m_file.IsNew)
      {
        // New scripts have no name yet, so the name prompt is raised here. The reply's tag and
        // Next then lead into TestForTag.
        PromptForTag();
      }
      else
      {
        m_tag = m_file.Tag;
        Next();
      }
    }

    private void PromptForTag()
    {
      App.Messenger.NotifyColleagues(PromptForTagMessage, m_file);
    }

    private void TestForTag()
    {
      // An empty tag means no name was supplied, so the workflow ends here without saving.
      if (String.IsNullOrEmpty(m_tag))
      {
        Finish();
        m_tag = "oops";
      }
      else
      {
        if (m_mode == Mode.Rename)
        {
          // Rename goes through RenameScript so that the script's own name rules apply. Other
          // modes only set Tag and leave persisting it to the Save step.
          m_file.RenameScript(m_tag);
        }
        else
        {
          m_file.Tag = m_tag;
        }
        
        Next();
      }
    }

    private void Save()
    {
      m_file.Save();
      Next();
    }

    private void Run()
    {
      m_file.RunScript();
      Next();
    }

    private void Close()
    {
      App.Messenger.NotifyColleagues(CloseMessage);
      // Ends the workflow at once. The Finish still in the queue is never reached, because the
      // registrations have been removed.
      Finish();
    }

    private class StateAction
    {
      public Action Action { get; private set; }
      /// <summary>
      /// Lists the modes in which this step is queued.
      /// </summary>
      public IList<Mode> States { get; private set; }
      public StateAction(Action action, params Mode[] modes)
      {
        Action = action;
        States = modes;
      }
    }
  }
}
