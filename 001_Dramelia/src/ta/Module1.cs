/*
 * Supports loading and unloading of a C++ module. Two exception types report load failures, the
 * second also carrying a nested exception raised while the first was being handled.
 * ShutdownHandlerStack is a process-wide singleton, built by its static constructor, that keeps
 * handlers to run when the application domain unloads or the process exits.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Serialization;
using System.Security;

namespace ta
{
  [Serializable]
  internal class ModuleLoadException : Exception
  {
    /// <summary>
    /// Message text for a failure that happens while the primary load failure is being handled.
    /// </summary>
    public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";

    protected ModuleLoadException(SerializationInfo info, StreamingContext context) : base(info, context) {}

    public ModuleLoadException(string message, Exception inner) : base(message, inner) {}

    public ModuleLoadException(string message) : base(message) {}
  }

  [Serializable]
  internal class ModuleLoadExceptionHandlerException : ModuleLoadException
  {
    /// <summary>
    /// Placeholders in order: exception type, message, primary (inner) exception text, nested
    /// exception text.
    /// </summary>
    private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";
    private Exception nestedException;

    protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
      // Reads the value GetObjectData stores under the same key, so the two key strings must stay
      // identical.
      NestedException = (Exception)info.GetValue("NestedException", typeof(Exception));
    }

    public ModuleLoadExceptionHandlerException(string message, Exception inner, Exception nested) : base(message, inner)
    {
      NestedException = nested;
    }

    public Exception NestedException
    {
      get
      {
        return nestedException;
      }
      set
      {
        nestedException = value;
      }
    }

    public override string ToString()
    {
      string nestedString;
      string innerString;

      if (InnerException != null)
      {
        innerString = InnerException.ToString();
      }
      else
      {
        innerString = string.Empty;
      }

      if (NestedException != null)
      {
        nestedString = NestedException.ToString();
      }
      else
      {
        nestedString = string.Empty;
      }

      // A null message and a missing inner or nested exception become empty strings, so the layout
      // of the format stays intact.
      return string.Format(formatString, GetType(), Message != null ? Message : string.Empty, innerString != null ? innerString : string.Empty, nestedString != null ? nestedString : string.Empty);
    }

    [SecurityCritical]
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      base.GetObjectData(info, context);
      info.AddValue("NestedException", NestedException, typeof(Exception));
    }
  }
}

internal class ShutdownHandlerStack : System.Collections.Stack
{
  private static object syncRoot;
  internal static ShutdownHandlerStack Instance;

  [SecurityCritical]
  static ShutdownHandlerStack()
  {
    syncRoot = new object();
    Instance = new ShutdownHandlerStack();
  }

  [SecuritySafeCritical]
  private ShutdownHandlerStack()
  {
    EventHandler eventHandler = new EventHandler(this.InvokeHandlers);
    // The same handler is attached to both events, so InvokeHandlers runs on each of them that is
    // raised.
    AppDomain.CurrentDomain.DomainUnload += eventHandler;
    AppDomain.CurrentDomain.ProcessExit += eventHandler;
  }

  [SecurityCritical]
  [PrePrepareMethod]
  private void InvokeHandlers(object sender, EventArgs e)
  {
    lock (syncRoot)
    {
      // Enumerating a Stack yields the newest entry first, so handlers run in reverse order of
      // PushSafely, and an exception from one stops the rest.
      foreach (EventHandler eventHandler in this)
      {
        eventHandler(sender, e);
      }
    }
  }

  [SecuritySafeCritical]
  internal void PushSafely(EventHandler eventHandler)
  {
    lock (syncRoot)
    {
      // PrepareDelegate prepares the handler's code ahead of time so it can run during shutdown
      // without further compilation; the lock keeps pushes from overlapping InvokeHandlers.
      RuntimeHelpers.PrepareDelegate(eventHandler);
      Push(eventHandler);
    }
  }
}
