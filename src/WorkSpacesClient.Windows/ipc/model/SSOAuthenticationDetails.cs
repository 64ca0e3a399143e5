/*
 * Carries three strings across a Thrift protocol stream under wire IDs 1, 2 and 3: an auth code,
 * an auth state and a provider. SendAuthenticationDetailsArgs nests one of these as its field 1
 * and calls its ReadAsync and WriteAsync. Setters raise a flag in __isset, and a field counts for
 * writing, hashing and text only when it is flagged and non-null. Equality compares flags first
 * and values only where a flag is set.
 */
#pragma warning disable IDE0079
#pragma warning disable IDE0017
#pragma warning disable IDE1006
#pragma warning disable IDE0044
#pragma warning disable IDE0060

namespace WorkSpacesClient.Windows.ipc.model
{
  public class SSOAuthenticationDetails : Thrift.Protocol.TBase, Thrift.Protocol.TUnionBase
  {
    private string _authCode;
    private string _authState;
    private string _authProvider;

    /// <summary>
    /// Flags raised by the setters and never lowered here. They let a flagged value be told apart
    /// from a field that was never assigned.
    /// </summary>
    public Isset __isset;
    public struct Isset {
      public bool authCode;
      public bool authState;
      public bool authProvider;
    }

    public string AuthCode
    {
      get
      {
        return _authCode;
      }
      set
      {
        __isset.authCode = true;
        this._authCode = value;
      }
    }

    public string AuthState
    {
      get
      {
        return _authState;
      }
      set
      {
        __isset.authState = true;
        this._authState = value;
      }
    }

    public string AuthProvider
    {
      get
      {
        return _authProvider;
      }
      set
      {
        __isset.authProvider = true;
        this._authProvider = value;
      }
    }

    /// <summary>
    /// All three flags start false, so a fresh instance writes as an empty struct: header, stop
    /// marker, end.
    /// </summary>
    public SSOAuthenticationDetails()
    {
    }

    public async global::System.Threading.Tasks.Task ReadAsync(Thrift.Protocol.TProtocol iprot, global::System.Threading.CancellationToken cancellationToken)
    {
      // Incremented before the read and decremented in finally. When this struct sits inside
      // SendAuthenticationDetailsArgs, the counter then reflects two levels and still unwinds if
      // decoding throws.
      iprot.IncrementRecursionDepth();
      try
      {
        Thrift.Protocol.Entities.TField field;
        await iprot.ReadStructBeginAsync(cancellationToken);
        // Loops over fields until the stop marker. The stream may hold the fields in any order or
        // leave some out; absent ones keep their prior value and flag.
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
              if (field.Type == Thrift.Protocol.Entities.TType.String)
              {
                // Assigning through the property rather than the backing field is what raises the
                // flag, so WriteAsync will send the value on again.
                AuthCode = await iprot.ReadStringAsync(cancellationToken);
              }
              else
              {
                // A string ID with some other wire type is skipped, which leaves AuthCode and its
                // flag untouched.
                await Thrift.Protocol.Utilities.TProtocolUtil.SkipAsync(iprot, field.Type, cancellationToken);
              }
              break;
            case 2:
              if (field.Type == Thrift.Protocol.Entities.TType.String)
              {
                AuthState = await iprot.ReadStringAsync(cancellationToken);
              }
              else
              {
                await Thrift.Protocol.Utilities.TProtocolUtil.SkipAsync(iprot, field.Type, cancellationToken);
              }
              break;
            case 3:
              if (field.Type == Thrift.Protocol.Entities.TType.String)
              {
                AuthProvider = await iprot.ReadStringAsync(cancellationToken);
              }
              else
              {
                await Thrift.Protocol.Utilities.TProtocolUtil.SkipAsync(iprot, field.Type, cancellationToken);
              }
              break;
            // Skipping unknown IDs lets a sender with extra fields still be read; SkipAsync
            // consumes the whole value, nested or not.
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
        var struc = new Thrift.Protocol.Entities.TStruct("SSOAuthenticationDetails");
        await oprot.WriteStructBeginAsync(struc, cancellationToken);
        // A single TField is refilled for each field written, so name, type and ID must all be set
        // in each block.
        var field = new Thrift.Protocol.Entities.TField();
        // Both the flag and non-null are required; a property set to null is omitted from the
        // stream, and the reader then keeps its own prior value.
        if (AuthCode != null && __isset.authCode)
        {
          field.Name = "authCode";
          field.Type = Thrift.Protocol.Entities.TType.String;
          field.ID = 1;
          await oprot.WriteFieldBeginAsync(field, cancellationToken);
          await oprot.WriteStringAsync(AuthCode, cancellationToken);
          await oprot.WriteFieldEndAsync(cancellationToken);
        }
        if (AuthState != null && __isset.authState)
        {
          field.Name = "authState";
          field.Type = Thrift.Protocol.Entities.TType.String;
          field.ID = 2;
          await oprot.WriteFieldBeginAsync(field, cancellationToken);
          await oprot.WriteStringAsync(AuthState, cancellationToken);
          await oprot.WriteFieldEndAsync(cancellationToken);
        }
        if (AuthProvider != null && __isset.authProvider)
        {
          field.Name = "authProvider";
          field.Type = Thrift.Protocol.Entities.TType.String;
          field.ID = 3;
          await oprot.WriteFieldBeginAsync(field, cancellationToken);
          await oprot.WriteStringAsync(AuthProvider, cancellationToken);
          await oprot.WriteFieldEndAsync(cancellationToken);
        }
        // Ends the field list; without it the peer's read loop would keep consuming bytes as
        // further fields.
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
      var other = that as SSOAuthenticationDetails;
      if (other == null) return false;
      if (ReferenceEquals(this, other)) return true;
      // Each field needs matching flags, and flagged values must be equal by ordinal string
      // comparison. Two instances with nothing set are equal.
      return ((__isset.authCode == other.__isset.authCode) && ((!__isset.authCode) || (global::System.Object.Equals(AuthCode, other.AuthCode))))
        && ((__isset.authState == other.__isset.authState) && ((!__isset.authState) || (global::System.Object.Equals(AuthState, other.AuthState))))
        && ((__isset.authProvider == other.__isset.authProvider) && ((!__isset.authProvider) || (global::System.Object.Equals(AuthProvider, other.AuthProvider))));
    }

    public override int GetHashCode() {
      // Mixes fields in a fixed order, so moving a value from AuthCode to AuthState usually
      // changes the hash. With codes a then b set, the result is (62329+a)*397+b, with overflow
      // wrapping.
      int hashcode = 157;
      unchecked {
        if ((AuthCode != null) && __isset.authCode)
        {
          hashcode = (hashcode * 397) + AuthCode.GetHashCode();
        }
        if ((AuthState != null) && __isset.authState)
        {
          hashcode = (hashcode * 397) + AuthState.GetHashCode();
        }
        if ((AuthProvider != null) && __isset.authProvider)
        {
          hashcode = (hashcode * 397) + AuthProvider.GetHashCode();
        }
      }
      return hashcode;
    }

    public override string ToString()
    {
      // Prints each flagged non-null field with its full value. For example, only AuthProvider =
      // "x" gives SSOAuthenticationDetails(AuthProvider: x).
      var __sb = new global::System.Text.StringBuilder("SSOAuthenticationDetails(");
      bool __first = true;
      if (AuthCode != null && __isset.authCode)
      {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("AuthCode: ");
        __sb.Append(AuthCode);
      }
      if (AuthState != null && __isset.authState)
      {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("AuthState: ");
        __sb.Append(AuthState);
      }
      if (AuthProvider != null && __isset.authProvider)
      {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("AuthProvider: ");
        __sb.Append(AuthProvider);
      }
      __sb.Append(")");
      return __sb.ToString();
    }

  }

}
