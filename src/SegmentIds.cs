/*
 * JSON shapes for segment id lists: each element maps a part hash in "key" to its id in "value".
 * "key" and "segment_id" are required, so a reply missing either fails to deserialize.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Uploader
{
    [Serializable]
    class SegmentIdElement
    {
        [JsonProperty(PropertyName = "key", Required = Required.Always)]
        public string sha256;
        
        [JsonProperty(PropertyName = "value")]
        public long segmentId;
    }
    
    [Serializable]
    class SegmentIds
    {
        public List<SegmentIdElement> segment_ids = null;
    }
    
    [Serializable]
    class SegmentId
    {
        [JsonProperty(Required = Required.Always)]
        public long segment_id;
    }
}
