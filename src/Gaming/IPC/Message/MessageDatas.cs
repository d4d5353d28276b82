/*
 * Collects typed values in a string-keyed dictionary and takes each key from the value's type; an
 * instance is the payload carried as a request's Arguments and a reply's Data. Add(object) handles
 * null, several array types and Led or Group lists itself, copying arrays and lists into new
 * List<T> instances. Any other value goes to an exact-type lookup in MessageDataType.TypeNames.
 * Keys come from types, and the base Dictionary.Add throws ArgumentException on a repeated key, so
 * adding two values of the same type throws.
 */
using Gaming.API.Shared.GalraLix;
using SOLRATRA.FX.Core.Lighting;
using Gaming.API.Shared;
using Gaming.API.Shared.RenreRa;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gaming.IPC.Message;

public class MessageDatas : Dictionary<string, object>
{
    public void Add(object value)
    {
        // A second null is ignored, not rejected by the duplicate-key check.
        if (value == null)
        {
            if (!this.ContainsKey("Null"))
            {
                this.Add("Null", "");
            }
            return;
        }
       
        // int[] and uint[] are matched by exact type. The later array checks use is, which by
        // array covariance also accepts arrays whose reference-type elements derive from or
        // implement the named element type.
        if (value.GetType() == typeof(int[]))
        {
            this.Add("IntegerArray", new List<int>(((int[])value)));
            return;
        }
        if (value.GetType() == typeof(uint[]))
        {
            this.Add("UIntegerArray", new List<uint>(((uint[])value)));
            return;
        }
        if (value is IGalraLixLightZone[])
        {
            this.Add("GalraLixLightZoneArray", new List<IGalraLixLightZone>(((IGalraLixLightZone[])value)));
            return;
        }
        if (value is Gaming.API.Shared.AnimationType[])
        {
            this.Add("AnimationTypeArray", new List<Gaming.API.Shared.AnimationType>(((Gaming.API.Shared.AnimationType[])value)));
            return;
        }
        if (value is Gaming.API.Shared.Animation[])
        {
            this.Add("AnimationArray", new List<Gaming.API.Shared.Animation>(((Gaming.API.Shared.Animation[])value)));
            return;
        }
        if (value is SOLRATRA.FX.Core.Lighting.Animation[])
        {
            Add("AnimationArrayLegacy", new List<SOLRATRA.FX.Core.Lighting.Animation>(((SOLRATRA.FX.Core.Lighting.Animation[])value)));
            return;
        }
        if (value is List<SOLRATRA.FX.Core.Lighting.Led>)
        {
            Add("Fx20Leds", new List<SOLRATRA.FX.Core.Lighting.Led>((value as List<SOLRATRA.FX.Core.Lighting.Led>).ToArray()));
            return;
        }

        if (value is List<SOLRATRA.FX.Core.Lighting.Group>)
        {
            Add("Fx20Groups", new List<SOLRATRA.FX.Core.Lighting.Group>((value as List<SOLRATRA.FX.Core.Lighting.Group>).ToArray()));
            return;
        }

        // Storing a List<byte> makes Newtonsoft write a JSON array of numbers instead of the
        // base64 string it writes for byte[].
        if (value is byte[])
        {
            this.Add("ByteArray", new List<byte>(((byte[])value)));
            return;
        }
        
        if(value is Gaming.API.Shared.RenreRa.DeviceMetadata)
        {
            Add("AlientFx20DeviceMetadata", value);
            return;
        }
      
      
        // This lookup uses the exact type: Add(true) stores true under "Bool", but a type missing
        // from the table, or a subclass of a type that is in it, throws ArgumentException.
        if(!MessageDataType.TypeNames.ContainsKey(value.GetType())){
            throw new ArgumentException("Unknown type");
        }
        this.Add(MessageDataType.TypeNames[value.GetType()], value);
       
    }



    /// <summary>
    /// Example: after Add(5) this returns "(Int16:5)"; a null value prints as nothing after its
    /// colon.
    /// </summary>
    public override string ToString()
    {
        var kvps = this.Select(kvp => (kvp.Key != null ? kvp.Key : "null") + ":" + kvp.Value?.ToString());
        return "(" + string.Join(", ", kvps) + ")";
    }
}
