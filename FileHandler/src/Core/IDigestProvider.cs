namespace Core { public interface IDigestProvider { byte[] ComputeDigest(); } }
