namespace TelneRel.se
{
	/// <summary>
	/// Managing of flags via bit patterns
	/// </summary>
	public class BitState
	{
		public BitState(uint pat) { m_bpat = pat; }
		public BitState() { m_bpat = 0; }

		private uint m_bpat; 
		/// <summary>
		/// Bit pattern of flags
		/// </summary>
        public uint Data { get { return m_bpat; } set { m_bpat = value; } }

		/// <summary>
		/// Sets the bits of b when ro is true and clears them when false; every mutator returns the
		/// resulting pattern.
		/// </summary>
		public uint set(uint b, bool ro)
		{
			if (ro) 
				m_bpat |= b;
			else	
				m_bpat &= ~b;

			return m_bpat;
		}

		public uint setB(uint b)
		{
			m_bpat |= b;
			return m_bpat;
		}

		public uint remB(uint b)
		{
			m_bpat &= ~b;
			return m_bpat;
		}

		public uint setAll() 
		{
			m_bpat = uint.MaxValue;
			return m_bpat;
		}

		public uint reset() 
		{ 
			m_bpat = 0;
			return m_bpat;
		}
	}
}
