/*
 * Produces a 64-bit token from this assembly's identity and the metadata tokens of its nested
 * helper types, then caches it. ComputeIntegrityToken answers only callers from its own assembly,
 * judged by Assembly.GetCallingAssembly and a stack-frame check, and returns 0 to anyone else. On
 * its first accepted call it hashes the public key token, the assembly name and two derived ints,
 * and stores the result through TeaKeyStore; later calls return the stored value. The nested
 * hashers call each other in a fixed chain, so their results depend only on metadata tokens and
 * constants.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Diagnostics;

static class IntegrityGuard
{
    /// <summary>
    /// This is the single store holding the cached token, and it is also the lock object, so
    /// computing and saving happen for one caller at a time.
    /// </summary>
    private static TeaKeyStore _instance = new TeaKeyStore();

    /// <summary>
    /// NoInlining keeps this method's own frame on the stack, so CallingFunctionCheck can count
    /// frames from it.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static long ComputeIntegrityToken()
    {
        if (Assembly.GetCallingAssembly() != typeof(IntegrityGuard).Assembly || !CheckStackTrace())
            return 0;

        lock (_instance)
        {
            // A nonzero stored value means an earlier call finished, so it is returned without
            // hashing again. The store starts out holding 0.
            long ret = _instance.LoadKey();
            if (ret != 0) return ret;

            var exec = Assembly.GetExecutingAssembly();
            var bytes = new List<byte>();
            var exname = exec.GetName();
            var pkey = exname.GetPublicKeyToken();
            // An empty public key token, which an unsigned assembly reports, is treated like none
            // and adds no bytes.
            if (pkey != null && pkey.Length == 0) pkey = null;
            if (pkey != null) bytes.AddRange(pkey);
            // The name adds two bytes per UTF-16 code unit.
            bytes.AddRange(Encoding.Unicode.GetBytes(exname.Name));
            int typeToken = GetMetadataToken(typeof(IntegrityGuard));
            int seed = SeedProviderB.ComputeSeedB();
            // The four bytes of the type token and the four of the seed are interleaved in this
            // fixed order rather than appended whole. Reordering them changes every token.
            bytes.Add((byte)(typeToken >> 24));
            bytes.Add((byte)(seed >> 16));
            bytes.Add((byte)(typeToken >> 8));
            bytes.Add((byte)seed);
            bytes.Add((byte)(typeToken >> 16));
            bytes.Add((byte)(seed >> 8));
            bytes.Add((byte)typeToken);
            bytes.Add((byte)(seed >> 24));
            int count = bytes.Count;
            ulong s1 = 0;
            // Each byte is added in, then the running value is mixed by a shift-add and a
            // shift-xor, so every byte affects all later state.
            for (int i = 0; i != count; i++)
            {
                s1 += (byte)bytes[i];
                s1 += (s1 << 20);
                s1 ^= s1 >> 12;
                // Each input byte is cleared once it has been consumed.
                bytes[i] = 0;
            }
            // A final three-step mix spreads the last bytes through all 64 bits.
            s1 += (s1 << 6);
            s1 ^= (s1 >> 22);
            s1 += (s1 << 30);
            ret = (long)s1;
            ret ^= -70155146216906375L;

            // The token is saved enciphered, so the next call finds it nonzero at LoadKey and
            // returns it.
            _instance.SaveKey(ret);
            return ret;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool CheckStackTrace()
    {
        if (!CallingFunctionCheck())
            return false;
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool CallingFunctionCheck()
    {
        // Frame 0 is this method, frame 1 is CheckStackTrace, and frame 2 is the guarded method
        // (ComputeIntegrityToken, LoadKey or SaveKey). Frame 3 is whoever called that method, and
        // it is the frame judged here.
        var trace = new StackTrace();
        var frame = trace.GetFrame(3);
        var method = frame == null ? null : frame.GetMethod();
        var type = method == null ? null : method.DeclaringType;

        // A frame whose type is RuntimeMethodHandle fails, and so does a frame with no declaring
        // type.
        if (type == typeof(RuntimeMethodHandle))
            return false;

        if (type == null) return false;

        // Otherwise the calling frame passes only if its type belongs to this assembly.
        if (type.Assembly != typeof(IntegrityGuard).Assembly)
            return false;

        return true;
    }

    private static int GetMetadataToken(Type type)
    {
        return type.MetadataToken;
    }

    /// <summary>
    /// The hashers form a chain: SeedProviderB calls AssemblyHasher, which calls ModuleHasher,
    /// which calls SeedProviderA and MemberHasher; MemberHasher calls TypeHasher. TypeHasher calls
    /// no other hasher, so every chain ends.
    /// </summary>
    private sealed class ModuleHasher
    {
        public ModuleHasher() { }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ComputeModuleHash()
        {
            return HashMath.MixRight(HashMath.MixRight(SeedProviderA.ComputeSeedA(), HashMath.MixLeft(GetMetadataToken(typeof(ModuleHasher)), MemberHasher.ComputeMemberHash())), GetMetadataToken(typeof(AssemblyHasher)));
        }
    }

    private sealed class TypeHasher
    {
        public TypeHasher() { }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ComputeTypeHash()
        {
            // TypeHasher ends the chain by combining only metadata tokens.
            return HashMath.MixCombine(GetMetadataToken(typeof(TypeHasher)), HashMath.MixLeft(GetMetadataToken(typeof(SeedProviderB)), HashMath.MixRight(GetMetadataToken(typeof(MemberHasher)), HashMath.MixCombine(GetMetadataToken(typeof(SeedProviderA)), HashMath.MixLeft(GetMetadataToken(typeof(ModuleHasher)), GetMetadataToken(typeof(AssemblyHasher)))))));
        }
    }

    private sealed class MemberHasher
    {
        public MemberHasher() { }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ComputeMemberHash()
        {
            return HashMath.MixLeft(GetMetadataToken(typeof(SeedProviderA)), GetMetadataToken(typeof(TypeHasher)) ^ HashMath.MixRight(GetMetadataToken(typeof(MemberHasher)), HashMath.MixCombine(GetMetadataToken(typeof(AssemblyHasher)), TypeHasher.ComputeTypeHash())));
        }
    }

    private sealed class AssemblyHasher
    {
        public AssemblyHasher() { }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ComputeAssemblyHash()
        {
            return HashMath.MixLeft(GetMetadataToken(typeof(AssemblyHasher)), HashMath.MixCombine(HashMath.MixRight(GetMetadataToken(typeof(ModuleHasher)), GetMetadataToken(typeof(SeedProviderB))), HashMath.MixCombine(GetMetadataToken(typeof(SeedProviderA)) ^ -1848019836, ModuleHasher.ComputeModuleHash())));
        }
    }

    /// <summary>
    /// Keeps one 64-bit value as two ints, enciphered with 32 rounds under a fixed four-word key,
    /// and hands it back deciphered.
    /// </summary>
    private sealed class TeaKeyStore
    {
        private int v1, v2;
        internal TeaKeyStore()
        {
            // Storing 0 here means the first LoadKey deciphers back to 0, the value
            // ComputeIntegrityToken treats as not yet computed.
            SaveKey(0);
        }

        static int[] key = {
            0x11111111,
            0x22222222,
            0x33333333,
            0x44444444
        };

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal long LoadKey()
        {
            // Callers from another assembly, or callers failing the stack check, get a fixed value
            // instead of the stored one.
            if (Assembly.GetCallingAssembly() != typeof(TeaKeyStore).Assembly || !CheckStackTrace())
                return 0x2C88B0L;
            unchecked
            {
                int[] key = { TeaKeyStore.key[0], TeaKeyStore.key[1], TeaKeyStore.key[2], TeaKeyStore.key[3] };

                const int DELTA = unchecked((int)0x9E3779B9);
                const int rounds = 32;

                int v4, v5;
                // Deciphering starts from the sum that the 32 enciphering rounds end at: 32 ×
                // DELTA, wrapped to 32 bits, is 0xC6EF3720.
                int sum = unchecked((int)0xC6EF3720);

                v4 = v1;
                v5 = v2;

                for (int i = 0; i != rounds; i++)
                {
                    // Each round undoes one SaveKey round in reverse order, taking off v5's term
                    // and then v4's. So LoadKey returns exactly the value last passed to SaveKey.
                    v5 -= ((v4 << 4) ^ (v4 >> 5)) + v4 ^ ((sum + key[(sum >> 11) & 3]));
                    sum -= DELTA;
                    v4 -= ((v5 << 4) ^ (v5 >> 5)) + v5 ^ sum + key[sum & 3];
                }
                // The local copy of the key is zeroed once used.
                for (int i = 0; i != 4; i++) key[i] = 0;
                // v5 becomes the high 32 bits and v4 the low 32, matching the split in SaveKey.
                ulong v7 = (ulong)v5 << 32;
                v7 |= (uint)v4;
                return (long)v7;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void SaveKey(long val)
        {
            if (Assembly.GetCallingAssembly() != typeof(TeaKeyStore).Assembly || !CheckStackTrace())
                return;

            unchecked
            {
                int[] key = { TeaKeyStore.key[0], TeaKeyStore.key[1], TeaKeyStore.key[2], TeaKeyStore.key[3] };
                const int DELTA = unchecked((int)0x9E3779B9);
                const int rounds = 32;

                // The low 32 bits go into v4 and the high 32 into v5.
                int v4 = (int)val;
                int v5 = (int)(val >> 32);
                int sum = 0;
                for (int i = 0; i != rounds; i++)
                {
                    // Each round adds to v4 a mix of v5 keyed by sum and a key word chosen by
                    // sum's low two bits. Sum then grows by DELTA, and v5 gains a mix of v4 keyed
                    // by bits 11 and 12 of sum.
                    v4 += ((v5 << 4) ^ (v5 >> 5)) + v5 ^ sum + key[sum & 3];
                    sum += DELTA;
                    v5 += ((v4 << 4) ^ (v4 >> 5)) + v4 ^ sum + key[(sum >> 11) & 3];
                }
                for (int i = 0; i != 4; i++) key[i] = 0;
                // Only the enciphered halves are kept in the fields.
                v1 = v4;
                v2 = v5;
            }
        }
    }

    private sealed class SeedProviderA
    {
        public SeedProviderA() { }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ComputeSeedA()
        {
            return HashMath.MixCombine(HashMath.MixLeft(MemberHasher.ComputeMemberHash() ^ 527758446, GetMetadataToken(typeof(TypeHasher))), HashMath.MixRight(GetMetadataToken(typeof(SeedProviderB)) ^ GetMetadataToken(typeof(AssemblyHasher)), -1855263577));
        }
    }

    private sealed class SeedProviderB
    {
        public SeedProviderB() { }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ComputeSeedB()
        {
            // This seed feeds four bytes into ComputeIntegrityToken and pulls in the whole chain
            // through AssemblyHasher.
            return HashMath.MixCombine(HashMath.MixRight(GetMetadataToken(typeof(MemberHasher)), HashMath.MixCombine(GetMetadataToken(typeof(SeedProviderB)), GetMetadataToken(typeof(ModuleHasher)))), AssemblyHasher.ComputeAssemblyHash());
        }
    }

    /// <summary>
    /// These are three integer mixers; unchecked makes overflow wrap instead of throwing in a
    /// checked build.
    /// </summary>
    private static class HashMath
    {
        internal static int MixLeft(int a, int b)
        {
            return unchecked(a ^ (b + 1292827501));
        }

        internal static int MixRight(int a, int b)
        {
            return unchecked((a - 1500034183) ^ (b + 1731656682));
        }

        internal static int MixCombine(int a, int b)
        {
            return unchecked(a ^ ((b - 402968159) ^ (a - b)));
        }
    }
}
