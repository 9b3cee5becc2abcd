/*
 * Maps integer ids to strings through a thread-safe cache and, when the type first loads,
 * classifies the code that triggered the load. The static constructor reads one stack frame, sets
 * a LoadFlags bit and adds a frame-dependent value to callerHash. For frames without a declaring
 * type it calls IsTrustedCaller. Decompress is a standalone back-reference decoder over byte
 * arrays.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

internal static partial class StringResolver
{
	/// <summary>
	/// NoInlining keeps this constructor and GetString as separate stack frames, so the fixed frame
	/// offsets used below land on the intended callers.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	static StringResolver()
	{
		int seed = -403986076;
		int offset = -148031963 - seed;
		StringResolver.cache = new ConcurrentDictionary<int, string>();
		int skip = 2;
		// Skips two frames. skip then becomes 0, so GetFrame(0) is the first frame past them, and
		// the later additions or subtractions of skip change nothing.
		StackTrace stackTrace = new StackTrace(skip, false);
		skip -= 2;
		StackFrame frame = stackTrace.GetFrame(skip);
		int frameIndex = skip;
		if (frame == null)
		{
			stackTrace = new StackTrace();
			frameIndex = 1;
			frame = stackTrace.GetFrame(frameIndex);
		}
		int hash = -~~-~-~-~-~(1213879485 + seed + offset) ^ ~-(-~~-~-~(99583932 ^ seed ^ offset));
		MethodBase method = (frame != null) ? frame.GetMethod() : null;
		if (frame != null)
		{
			hash ^= ~-~-(-~~-~(-974119776 - seed + offset));
		}
		Type callerType = (method != null) ? method.DeclaringType : null;
		// Exactly one flag is set: Reflected when the declaring type is RuntimeMethodHandle,
		// IsTrustedCaller's verdict when there is no declaring type, and Trusted otherwise.
		if (callerType == typeof(RuntimeMethodHandle))
		{
			StringResolver.loadFlags |= LoadFlags.Reflected;
			hash ^= (-391502206 ^ seed ^ offset) + skip;
		}
		else if (callerType == null)
		{
			if (StringResolver.IsTrustedCaller(stackTrace, frameIndex))
			{
				StringResolver.loadFlags |= LoadFlags.Trusted;
				hash ^= -~~-~-~-~(-148056002 - seed - offset) - skip;
			}
			else
			{
				StringResolver.loadFlags |= LoadFlags.Untrusted;
				hash ^= -~-~-~~-~(391465710 ^ seed ^ offset);
			}
		}
		else
		{
			hash ^= -~-~~-(-~~(seed + 148007928 + offset)) - skip;
			StringResolver.loadFlags |= LoadFlags.Trusted;
		}
		StringResolver.callerHash += hash;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static string GetString(int id)
	{
		string text;
		// On a miss, threads racing on the same id both compute and store identical text, so the
		// overwrite in the cache is harmless.
		if (StringResolver.cache.TryGetValue(id, out text))
		{
			return text;
		}
		return StringResolver.GetString(id, true);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static string GetString(int id, bool addToCache)
	{
		// The string table is not part of the sources, so the id itself stands for its text.
		string text = id.ToString(CultureInfo.InvariantCulture);
		if (addToCache)
		{
			StringResolver.cache[id] = text;
		}
		return text;
	}

	private static AssemblyName GetAssemblyName(Assembly assembly)
	{
		AssemblyName name;
		try
		{
			name = assembly.GetName();
		}
		catch
		{
			name = new AssemblyName(assembly.FullName);
		}
		return name;
	}

	private static byte[] GetPublicKeyToken(AssemblyName assemblyName)
	{
		// Empty tokens become null, so callers need only a null test to recognise an unsigned
		// assembly.
		byte[] result = assemblyName.GetPublicKeyToken();
		if (result != null && result.Length == 0)
		{
			result = null;
		}
		return result;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static bool IsTrustedCaller(StackTrace stackTrace, int index)
	{
		// The frame right after index passes if its assembly's token is 8 bytes with the fixed
		// first and last bytes. Otherwise later frames are scanned: any frame from this class's
		// assembly passes, and reaching the end of the trace fails.
		StackFrame frame = stackTrace.GetFrame(++index);
		Assembly assembly = (frame != null) ? frame.GetMethod()?.DeclaringType?.Assembly : null;
		if (assembly != null)
		{
			AssemblyName name = StringResolver.GetAssemblyName(assembly);
			byte[] token = StringResolver.GetPublicKeyToken(name);
			if (token != null && token.Length == 8 && token[0] == 183 && token[7] == 137)
			{
				return true;
			}
		}
		for (;;)
		{
			frame = stackTrace.GetFrame(++index);
			if (frame == null)
			{
				return false;
			}
			assembly = frame.GetMethod()?.DeclaringType?.Assembly;
			if (assembly != null && assembly == typeof(StringResolver).Assembly)
			{
				return true;
			}
		}
	}

	private static void Decompress(byte[] source, int position, byte[] target)
	{
		int written = 0;
		int mask = 128;
		int flags = 0;
		int length = target.Length;
		while (written < length)
		{
			// Mask starts at 128 so the first shift reaches 256 and reads a flag byte. Each flag
			// byte then governs the next eight items, and a set bit marks a back-reference.
			mask <<= 1;
			if (mask == 256)
			{
				mask = 1;
				flags = source[position++];
			}
			if ((flags & mask) != 0)
			{
				// Bytes 0x0C 0x05 give count (12>>2)+3 = 6 and distance 0x0C05 & 1023 = 5. Six
				// bytes are copied from five back, so the overlapping copy repeats a pattern.
				int count = (source[position] >> 2) + 3;
				int distance = (source[position] << 8 | source[position + 1]) & 1023;
				position += 2;
				int from = written - distance;
				if (from < 0)
				{
					return;
				}
				while (--count >= 0 && written < length)
				{
					target[written++] = target[from++];
				}
			}
			else
			{
				target[written++] = source[position++];
			}
		}
	}

	private static int streamKey;

	private static short keyLength;

	private static int callerHash;

	private static byte[] publicKeyToken;

	private static ConcurrentDictionary<int, string> cache;

	private static int state;

	private static ResourceStream resourceStream;

	private static byte[] sharedKey;

	private static LoadFlags loadFlags;

	private sealed class ResourceStream
	{
		public ResourceStream(Stream stream)
		{
			this.stream = stream;
			this.buffer = new byte[4];
		}

		private Stream stream;

		private byte[] buffer;
	}

	[Flags]
	private enum LoadFlags
	{
		Reflected = 1,
		Trusted = 2,
		Untrusted = 4
	}
}
