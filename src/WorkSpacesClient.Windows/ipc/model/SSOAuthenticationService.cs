/*
 * Defines one remote call, SendAuthenticationDetails, which takes an SSOAuthenticationDetails and
 * returns an SSOAuthenticationServerState. Client writes the call as a message holding
 * SendAuthenticationDetailsArgs, flushes, and then reads either a SendAuthenticationDetailsResult
 * or an application exception. AsyncProcessor is the receiving side: it reads the message header,
 * picks a handler by method name, decodes the same args, calls an IAsync implementation and
 * answers under the caller's sequence ID. Both sides share the args and result classes, so their
 * field IDs must agree: 1 for the details and 0 for the return value.
 */
#pragma warning disable IDE0079
#pragma warning disable IDE0017
#pragma warning disable IDE1006
#pragma warning disable IDE0044
#pragma warning disable IDE0060

namespace WorkSpacesClient.Windows.ipc.model
{
public class SSOAuthenticationService {
  /// <summary>
  /// The contract AsyncProcessor dispatches to on the receiving side and that Client satisfies on
  /// the calling side.
  /// </summary>
  public interface IAsync {
    global::System.Threading.Tasks.Task<SSOAuthenticationServerState> SendAuthenticationDetailsAsync(SSOAuthenticationDetails authDetails, global::System.Threading.CancellationToken cancellationToken = default);
  }
  public class Client : Thrift.TBaseClient, global::System.IDisposable, IAsync {
    /// <summary>
    /// Uses one protocol for both sending the call and reading the reply.
    /// </summary>
    public Client(Thrift.Protocol.TProtocol protocol) : this(protocol, protocol)
    {
    }

    public Client(Thrift.Protocol.TProtocol inputProtocol, Thrift.Protocol.TProtocol outputProtocol) : base(inputProtocol, outputProtocol)
    {
    }

    /// <summary>
    /// A full round trip in one await. It writes the call, flushes, then blocks reading the reply
    /// from InputProtocol, so calls on one Client must not overlap.
    /// </summary>
    public async global::System.Threading.Tasks.Task<SSOAuthenticationServerState> SendAuthenticationDetailsAsync(SSOAuthenticationDetails authDetails, global::System.Threading.CancellationToken cancellationToken = default)
    {
      // The header names the method; the processor's map on the far side looks it up by this exact
      // string.
      await OutputProtocol.WriteMessageBeginAsync(new Thrift.Protocol.Entities.TMessage("SendAuthenticationDetails", Thrift.Protocol.Entities.TMessageType.Call, SeqId), cancellationToken);

      var args = new SendAuthenticationDetailsArgs();
      args.AuthDetails = authDetails;
      await args.WriteAsync(OutputProtocol, cancellationToken);
      await OutputProtocol.WriteMessageEndAsync(cancellationToken);
      // Flushing before the read matters: a buffered transport would otherwise hold the call while
      // the client waits for a reply that never comes.
      await OutputProtocol.Transport.FlushAsync(cancellationToken);

      var msg = await InputProtocol.ReadMessageBeginAsync(cancellationToken);

      // The peer answered with an application exception. It is read and the message end consumed
      // before throwing, so the input stream is left at a message boundary.
      if (msg.Type == Thrift.Protocol.Entities.TMessageType.Exception) {
        var x = await Thrift.TApplicationException.ReadAsync(InputProtocol, cancellationToken);
        await InputProtocol.ReadMessageEndAsync(cancellationToken);
        throw x;
      }
      var result = new SendAuthenticationDetailsResult();
      await result.ReadAsync(InputProtocol, cancellationToken);
      await InputProtocol.ReadMessageEndAsync(cancellationToken);

      // The success flag is raised only if field 0 was present. A reply without it ends in the
      // MissingResult exception below rather than a default enum value.
      if (result.__isset.success) {
        return result.Success;
      }
      throw new Thrift.TApplicationException(Thrift.TApplicationException.ExceptionType.MissingResult, "SendAuthenticationDetails failed: unknown result");
    }    void global::System.IDisposable.Dispose() => base.Dispose();
  }
  public class AsyncProcessor : Thrift.Processor.ITAsyncProcessor {
    private IAsync _iAsync;
    protected delegate global::System.Threading.Tasks.Task ProcessFunction(int seqid, Thrift.Protocol.TProtocol iprot, Thrift.Protocol.TProtocol oprot, global::System.Threading.CancellationToken cancellationToken);
    /// <summary>
    /// Maps method names from incoming message headers to handlers; the constructor fills it with
    /// the single entry this service has.
    /// </summary>
    protected global::System.Collections.Generic.Dictionary<string, ProcessFunction> processMap_ = new global::System.Collections.Generic.Dictionary<string, ProcessFunction>();
    public AsyncProcessor(IAsync iAsync)
    {
      // The null check runs before any handler is registered, so a processor never exists without
      // an implementation.
      if (iAsync == null) throw new global::System.ArgumentNullException(nameof(iAsync));

      _iAsync = iAsync;
      processMap_["SendAuthenticationDetails"] = SendAuthenticationDetails_ProcessAsync;
    }

    public async global::System.Threading.Tasks.Task<bool> ProcessAsync(Thrift.Protocol.TProtocol iprot, Thrift.Protocol.TProtocol oprot)
    {
      return await ProcessAsync(iprot, oprot, global::System.Threading.CancellationToken.None);
    }

    /// <summary>
    /// Handles exactly one message per call. It returns false only when an IOException escapes; any
    /// other exception propagates to the caller.
    /// </summary>
    public async global::System.Threading.Tasks.Task<bool> ProcessAsync(Thrift.Protocol.TProtocol iprot, Thrift.Protocol.TProtocol oprot, global::System.Threading.CancellationToken cancellationToken)
    {
      try {
        var msg = await iprot.ReadMessageBeginAsync(cancellationToken);
        ProcessFunction fn;
        processMap_.TryGetValue(msg.Name, out fn);
        // No handler for that name. The args struct is skipped whole so the input stays in step,
        // and the caller gets an UnknownMethod exception under its own sequence ID.
        if (fn == null) {
          await Thrift.Protocol.Utilities.TProtocolUtil.SkipAsync(iprot, Thrift.Protocol.Entities.TType.Struct, cancellationToken);
          await iprot.ReadMessageEndAsync(cancellationToken);
          var x = new Thrift.TApplicationException(Thrift.TApplicationException.ExceptionType.UnknownMethod, "Invalid method name: '" + msg.Name + "'");
          await oprot.WriteMessageBeginAsync(new Thrift.Protocol.Entities.TMessage(msg.Name, Thrift.Protocol.Entities.TMessageType.Exception, msg.SeqID), cancellationToken);
          await x.WriteAsync(oprot, cancellationToken);
          await oprot.WriteMessageEndAsync(cancellationToken);
          await oprot.Transport.FlushAsync(cancellationToken);
          // Returns true because the unknown call was answered and the connection can take the
          // next message.
          return true;
        }

        // The handler reads the rest of the message and writes and flushes the reply itself.
        await fn(msg.SeqID, iprot, oprot, cancellationToken);

      }
      catch (global::System.IO.IOException)
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Reads the arguments and ends the input message before invoking the implementation. A null
    /// AuthDetails can reach it if field 1 was missing.
    /// </summary>
    public async global::System.Threading.Tasks.Task SendAuthenticationDetails_ProcessAsync(int seqid, Thrift.Protocol.TProtocol iprot, Thrift.Protocol.TProtocol oprot, global::System.Threading.CancellationToken cancellationToken)
    {
      var args = new SendAuthenticationDetailsArgs();
      await args.ReadAsync(iprot, cancellationToken);
      await iprot.ReadMessageEndAsync(cancellationToken);
      var result = new SendAuthenticationDetailsResult();
      try {
        // The reply header is written only after the implementation returns, so an exception
        // thrown inside it leaves nothing half-written in oprot.
        result.Success = await _iAsync.SendAuthenticationDetailsAsync(args.AuthDetails, cancellationToken);
        await oprot.WriteMessageBeginAsync(new Thrift.Protocol.Entities.TMessage("SendAuthenticationDetails", Thrift.Protocol.Entities.TMessageType.Reply, seqid), cancellationToken); 
        await result.WriteAsync(oprot, cancellationToken);
      }
      catch (Thrift.Transport.TTransportException)
      {
        // Transport failures are rethrown rather than answered, since a reply could not be
        // delivered on a broken transport anyway.
        throw;
      }
      catch (global::System.Exception ex)
      {
        // Any other failure is logged to standard error and reported to the caller as an
        // InternalError exception message with the same sequence ID.
        global::System.Console.Error.WriteLine("Error occurred in processor:");
        global::System.Console.Error.WriteLine(ex.ToString());
        var x = new Thrift.TApplicationException(Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        await oprot.WriteMessageBeginAsync(new Thrift.Protocol.Entities.TMessage("SendAuthenticationDetails", Thrift.Protocol.Entities.TMessageType.Exception, seqid), cancellationToken); 
        await x.WriteAsync(oprot, cancellationToken);
      }
      // Ends and flushes both the normal reply and the exception reply, so each path leaves one
      // complete message on the wire.
      await oprot.WriteMessageEndAsync(cancellationToken);
      await oprot.Transport.FlushAsync(cancellationToken);
    }
  }
  /// <summary>
  /// Wraps the call's single parameter as field 1 of a struct named SendAuthenticationDetails_args.
  /// </summary>
  public class SendAuthenticationDetailsArgs : Thrift.Protocol.TBase, Thrift.Protocol.TUnionBase
  {
    private SSOAuthenticationDetails _authDetails;

    public Isset __isset;
    public struct Isset {
      public bool authDetails;
    }

    public SSOAuthenticationDetails AuthDetails
    {
      get
      {
        return _authDetails;
      }
      set
      {
        __isset.authDetails = true;
        this._authDetails = value;
      }
    }

    public async global::System.Threading.Tasks.Task ReadAsync(Thrift.Protocol.TProtocol iprot, global::System.Threading.CancellationToken cancellationToken)
    {
      iprot.IncrementRecursionDepth();
      try
      {
        Thrift.Protocol.Entities.TField field;
        await iprot.ReadStructBeginAsync(cancellationToken);
        while (true)
        {
          field = await iprot.ReadFieldBeginAsync(cancellationToken);
          if (field.Type == Thrift.Protocol.Entities.TType.Stop)
          {
            break;
          }
          switch (field.ID)
          {
            case 1:
              if (field.Type == Thrift.Protocol.Entities.TType.Struct)
              {
                // A new details object is made for each read, and its own ReadAsync consumes the
                // nested struct up to its stop marker.
                AuthDetails = new SSOAuthenticationDetails();
                await AuthDetails.ReadAsync(iprot, cancellationToken);
              }
              else
              {
                await Thrift.Protocol.Utilities.TProtocolUtil.SkipAsync(iprot, field.Type, cancellationToken);
              }
              break;
            default: 
              await Thrift.Protocol.Utilities.TProtocolUtil.SkipAsync(iprot, field.Type, cancellationToken);
              break;
          }

          await iprot.ReadFieldEndAsync(cancellationToken);
        }

        await iprot.ReadStructEndAsync(cancellationToken);
      }
      finally
      {
        iprot.DecrementRecursionDepth();
      }
    }

    public async global::System.Threading.Tasks.Task WriteAsync(Thrift.Protocol.TProtocol oprot, global::System.Threading.CancellationToken cancellationToken)
    {
      oprot.IncrementRecursionDepth();
      try
      {
        var struc = new Thrift.Protocol.Entities.TStruct("SendAuthenticationDetails_args");
        await oprot.WriteStructBeginAsync(struc, cancellationToken);
        var field = new Thrift.Protocol.Entities.TField();
        // Omits the field when AuthDetails is null; the processor then passes null on to the
        // implementation.
        if (AuthDetails != null && __isset.authDetails)
        {
          field.Name = "authDetails";
          field.Type = Thrift.Protocol.Entities.TType.Struct;
          field.ID = 1;
          await oprot.WriteFieldBeginAsync(field, cancellationToken);
          await AuthDetails.WriteAsync(oprot, cancellationToken);
          await oprot.WriteFieldEndAsync(cancellationToken);
        }
        await oprot.WriteFieldStopAsync(cancellationToken);
        await oprot.WriteStructEndAsync(cancellationToken);
      }
      finally
      {
        oprot.DecrementRecursionDepth();
      }
    }

    public override bool Equals(object that)
    {
      var other = that as SendAuthenticationDetailsArgs;
      if (other == null) return false;
      if (ReferenceEquals(this, other)) return true;
      return ((__isset.authDetails == other.__isset.authDetails) && ((!__isset.authDetails) || (global::System.Object.Equals(AuthDetails, other.AuthDetails))));
    }

    public override int GetHashCode() {
      int hashcode = 157;
      unchecked {
        if ((AuthDetails != null) && __isset.authDetails)
        {
          hashcode = (hashcode * 397) + AuthDetails.GetHashCode();
        }
      }
      return hashcode;
    }

    public override string ToString()
    {
      var __sb = new global::System.Text.StringBuilder("SendAuthenticationDetails_args(");
      bool __first = true;
      if (AuthDetails != null && __isset.authDetails)
      {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("AuthDetails: ");
        __sb.Append(AuthDetails== null ? "<null>" : AuthDetails.ToString());
      }
      __sb.Append(")");
      return __sb.ToString();
    }

  }

  /// <summary>
  /// Wraps the return value as field 0, which is read back into Success with its flag raised.
  /// </summary>
  public class SendAuthenticationDetailsResult : Thrift.Protocol.TBase, Thrift.Protocol.TUnionBase
  {
    private SSOAuthenticationServerState _success;

    public Isset __isset;
    public struct Isset {
      public bool success;
    }

    public SSOAuthenticationServerState Success
    {
      get
      {
        return _success;
      }
      set
      {
        __isset.success = true;
        this._success = value;
      }
    }

    public async global::System.Threading.Tasks.Task ReadAsync(Thrift.Protocol.TProtocol iprot, global::System.Threading.CancellationToken cancellationToken)
    {
      iprot.IncrementRecursionDepth();
      try
      {
        Thrift.Protocol.Entities.TField field;
        await iprot.ReadStructBeginAsync(cancellationToken);
        while (true)
        {
          field = await iprot.ReadFieldBeginAsync(cancellationToken);
          if (field.Type == Thrift.Protocol.Entities.TType.Stop)
          {
            break;
          }
          switch (field.ID)
          {
            case 0:
              if (field.Type == Thrift.Protocol.Entities.TType.I32)
              {
                // The integer is cast straight to SSOAuthenticationServerState, so any value the
                // server sends is stored as it is.
                Success = (SSOAuthenticationServerState)await iprot.ReadI32Async(cancellationToken);
              }
              else
              {
                await Thrift.Protocol.Utilities.TProtocolUtil.SkipAsync(iprot, field.Type, cancellationToken);
              }
              break;
            default: 
              await Thrift.Protocol.Utilities.TProtocolUtil.SkipAsync(iprot, field.Type, cancellationToken);
              break;
          }

          await iprot.ReadFieldEndAsync(cancellationToken);
        }

        await iprot.ReadStructEndAsync(cancellationToken);
      }
      finally
      {
        iprot.DecrementRecursionDepth();
      }
    }

    public async global::System.Threading.Tasks.Task WriteAsync(Thrift.Protocol.TProtocol oprot, global::System.Threading.CancellationToken cancellationToken)
    {
      oprot.IncrementRecursionDepth();
      try
      {
        var struc = new Thrift.Protocol.Entities.TStruct("SendAuthenticationDetails_result");
        await oprot.WriteStructBeginAsync(struc, cancellationToken);
        var field = new Thrift.Protocol.Entities.TField();

        // The enum has no null state, so the flag alone decides whether field 0 is written. The
        // processor always sets Success before writing.
        if (this.__isset.success)
        {
          field.Name = "Success";
          field.Type = Thrift.Protocol.Entities.TType.I32;
          field.ID = 0;
          await oprot.WriteFieldBeginAsync(field, cancellationToken);
          await oprot.WriteI32Async((int)Success, cancellationToken);
          await oprot.WriteFieldEndAsync(cancellationToken);
        }

        await oprot.WriteFieldStopAsync(cancellationToken);
        await oprot.WriteStructEndAsync(cancellationToken);
      }
      finally
      {
        oprot.DecrementRecursionDepth();
      }
    }

    public override bool Equals(object that)
    {
      var other = that as SendAuthenticationDetailsResult;
      if (other == null) return false;
      if (ReferenceEquals(this, other)) return true;
      // Two results are equal when both lack a value or both hold the same state; an unset Success
      // is ignored.
      return ((__isset.success == other.__isset.success) && ((!__isset.success) || (global::System.Object.Equals(Success, other.Success))));
    }

    public override int GetHashCode() {
      // Only a set Success changes the hash: 157*397+h = 62329+h for a state hash h, and 157 when
      // unset.
      int hashcode = 157;
      unchecked {
        if (__isset.success)
        {
          hashcode = (hashcode * 397) + Success.GetHashCode();
        }
      }
      return hashcode;
    }

    public override string ToString()
    {
      var __sb = new global::System.Text.StringBuilder("SendAuthenticationDetails_result(");
      bool __first = true;
      if (__isset.success)
      {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("Success: ");
        __sb.Append(Success);
      }
      __sb.Append(")");
      return __sb.ToString();
    }

  }

}
}
