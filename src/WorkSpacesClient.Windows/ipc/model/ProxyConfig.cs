/*
 * Holds a proxy setting and moves it across a Thrift protocol stream: a type, an address and a
 * port, the port kept as a string. Each property setter raises the matching flag in __isset.
 * WriteAsync, Equals, GetHashCode and ToString then look only at flagged fields, and for the two
 * strings WriteAsync, GetHashCode and ToString also skip nulls. ReadAsync fills fields by wire IDs
 * 1 to 3 through the same setters, so a write followed by a read restores both the values and
 * their flags.
 */
#pragma warning disable IDE0079
#pragma warning disable IDE0017
#pragma warning disable IDE1006
#pragma warning disable IDE0044
#pragma warning disable IDE0060

namespace WorkSpacesClient.Windows.ipc.model
{
  public class ProxyConfig : Thrift.Protocol.TBase, Thrift.Protocol.TUnionBase
  {
    private ProxyType _proxyType;
    private string _proxyAddress;
    private string _proxyPort;

    /// <summary>
    /// One flag per field. The setters raise them and nothing in this class lowers them. ProxyType
    /// depends on its flag most, since an enum has no null to mark it absent.
    /// </summary>
    public Isset __isset;
    public struct Isset {
      public bool proxyType;
      public bool proxyAddress;
      public bool proxyPort;
    }

    public ProxyType ProxyType
    {
      get
      {
        return _proxyType;
      }
      set
      {
        __isset.proxyType = true;
        this._proxyType = value;
      }
    }

    public string ProxyAddress
    {
      get
      {
        return _proxyAddress;
      }
      set
      {
        __isset.proxyAddress = true;
        this._proxyAddress = value;
      }
    }

    public string ProxyPort
    {
      get
      {
        return _proxyPort;
      }
      set
      {
        __isset.proxyPort = true;
        this._proxyPort = value;
      }
    }

    /// <summary>
    /// Leaves every flag false, so writing a fresh instance puts out only the struct header and the
    /// stop marker.
    /// </summary>
    public ProxyConfig()
    {
    }

    public async global::System.Threading.Tasks.Task ReadAsync(Thrift.Protocol.TProtocol iprot, global::System.Threading.CancellationToken cancellationToken)
    {
      // Paired with the decrement in finally, so the protocol's nesting counter stays balanced
      // even when a read throws or is cancelled.
      iprot.IncrementRecursionDepth();
      try
      {
        Thrift.Protocol.Entities.TField field;
        await iprot.ReadStructBeginAsync(cancellationToken);
        // Reads fields until the stop marker. Nothing is reset first, so a field missing from the
        // stream keeps whatever value and flag this instance already had.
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
              if (field.Type == Thrift.Protocol.Entities.TType.I32)
              {
                // The 32-bit value is cast straight to the enum, so whatever number the peer sends
                // is stored as it is.
                ProxyType = (ProxyType)await iprot.ReadI32Async(cancellationToken);
              }
              else
              {
                // A known ID arriving with an unexpected wire type is skipped, the same as an
                // unknown ID, instead of failing the read.
                await Thrift.Protocol.Utilities.TProtocolUtil.SkipAsync(iprot, field.Type, cancellationToken);
              }
              break;
            case 2:
              if (field.Type == Thrift.Protocol.Entities.TType.String)
              {
                ProxyAddress = await iprot.ReadStringAsync(cancellationToken);
              }
              else
              {
                await Thrift.Protocol.Utilities.TProtocolUtil.SkipAsync(iprot, field.Type, cancellationToken);
              }
              break;
            case 3:
              if (field.Type == Thrift.Protocol.Entities.TType.String)
              {
                ProxyPort = await iprot.ReadStringAsync(cancellationToken);
              }
              else
              {
                await Thrift.Protocol.Utilities.TProtocolUtil.SkipAsync(iprot, field.Type, cancellationToken);
              }
              break;
            // Unknown IDs, such as a field 4 from a peer with a larger schema, are skipped so the
            // rest of the struct still reads.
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
        var struc = new Thrift.Protocol.Entities.TStruct("ProxyConfig");
        await oprot.WriteStructBeginAsync(struc, cancellationToken);
        // One TField is reused; each block below sets its name, type and ID before
        // WriteFieldBeginAsync.
        var field = new Thrift.Protocol.Entities.TField();
        // ProxyType has no null state, so the flag alone decides whether it is written.
        if (__isset.proxyType)
        {
          field.Name = "proxyType";
          field.Type = Thrift.Protocol.Entities.TType.I32;
          field.ID = 1;
          await oprot.WriteFieldBeginAsync(field, cancellationToken);
          await oprot.WriteI32Async((int)ProxyType, cancellationToken);
          await oprot.WriteFieldEndAsync(cancellationToken);
        }
        // A string goes out only when it is both flagged and non-null; a flagged null is left out
        // of the stream.
        if (ProxyAddress != null && __isset.proxyAddress)
        {
          field.Name = "proxyAddress";
          field.Type = Thrift.Protocol.Entities.TType.String;
          field.ID = 2;
          await oprot.WriteFieldBeginAsync(field, cancellationToken);
          await oprot.WriteStringAsync(ProxyAddress, cancellationToken);
          await oprot.WriteFieldEndAsync(cancellationToken);
        }
        if (ProxyPort != null && __isset.proxyPort)
        {
          field.Name = "proxyPort";
          field.Type = Thrift.Protocol.Entities.TType.String;
          field.ID = 3;
          await oprot.WriteFieldBeginAsync(field, cancellationToken);
          await oprot.WriteStringAsync(ProxyPort, cancellationToken);
          await oprot.WriteFieldEndAsync(cancellationToken);
        }
        // The stop marker is what ends the field loop in the peer's ReadAsync.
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
      var other = that as ProxyConfig;
      if (other == null) return false;
      if (ReferenceEquals(this, other)) return true;
      // Fields match when their flags agree and, where set, their values are equal; an unset field
      // is ignored whatever it stores.
      return ((__isset.proxyType == other.__isset.proxyType) && ((!__isset.proxyType) || (global::System.Object.Equals(ProxyType, other.ProxyType))))
        && ((__isset.proxyAddress == other.__isset.proxyAddress) && ((!__isset.proxyAddress) || (global::System.Object.Equals(ProxyAddress, other.ProxyAddress))))
        && ((__isset.proxyPort == other.__isset.proxyPort) && ((!__isset.proxyPort) || (global::System.Object.Equals(ProxyPort, other.ProxyPort))));
    }

    public override int GetHashCode() {
      // Folds each flagged, non-null field in as hash*397+fieldHash, with overflow wrapping under
      // unchecked. With only one field set and its hash h, the result is 157*397+h = 62329+h.
      int hashcode = 157;
      unchecked {
        if (__isset.proxyType)
        {
          hashcode = (hashcode * 397) + ProxyType.GetHashCode();
        }
        if ((ProxyAddress != null) && __isset.proxyAddress)
        {
          hashcode = (hashcode * 397) + ProxyAddress.GetHashCode();
        }
        if ((ProxyPort != null) && __isset.proxyPort)
        {
          hashcode = (hashcode * 397) + ProxyPort.GetHashCode();
        }
      }
      return hashcode;
    }

    public override string ToString()
    {
      // Lists the same fields WriteAsync would send. For example, only ProxyPort = "8080" gives
      // ProxyConfig(ProxyPort: 8080), and none set gives ProxyConfig().
      var __sb = new global::System.Text.StringBuilder("ProxyConfig(");
      bool __first = true;
      if (__isset.proxyType)
      {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("ProxyType: ");
        __sb.Append(ProxyType);
      }
      if (ProxyAddress != null && __isset.proxyAddress)
      {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("ProxyAddress: ");
        __sb.Append(ProxyAddress);
      }
      if (ProxyPort != null && __isset.proxyPort)
      {
        if(!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("ProxyPort: ");
        __sb.Append(ProxyPort);
      }
      __sb.Append(")");
      return __sb.ToString();
    }

  }
}
