// Stand-in for MPD, the matching-pursuit wavelet library the wavelet files use (not served here).
// It holds the decomposition settings (MPParams), Gabor atoms, their byte encoding and the Wigner
// time-frequency energy the wavelet gathers ask for. Written from the callers (Wavelet3DFile, wavefile,
// CALLERELWaveletFile); the matching-pursuit decomposition itself (making atoms from a trace) is not
// part of it, since the library only decodes.
//
// Encoded trace: atom after atom, each EncodeLength(1, storePhase) bytes, little-endian, in the
// sbyte[] a wavelet file stores per trace (bytes below read as unsigned):
//   bytes 0-1  position code p (uint16): centre u = p * numSamples / 65536, in samples from the
//              first sample of the trace (numSamples = samples of the original trace)
//   bytes 2-3  scale code c (uint16): Gaussian scale s = c / 64 samples; c = 0 is an empty slot
//   bytes 4-5  frequency code f (uint16): angular frequency xi = f * pi / 65535, radians per sample
//   bytes 6-9  amplitude a (IEEE 754 float32)
//   byte  10   only when the phase is stored: phase code q (int8), phase = q * pi / 128 (the energy
//              below does not depend on it, so decoding skips it)
// So an atom takes 10 bytes, 11 with phase.
//
// Energy: the unit-energy Gabor atom g(t) = s^-1/2 * 2^1/4 * exp(-pi ((t-u)/s)^2) * exp(i (xi t + phase))
// (a trace holds a * g) has the Wigner distribution  W(t, w) = 2 exp(-2 pi (t-u)^2 / s^2) exp(-s^2 (w-xi)^2 / (2 pi)),
// and a book's time-frequency energy at sample t and angular frequency w (radians per sample, as the
// callers pass 2*pi*ZInterval*frequency) is the sum over its atoms of a^2 * W(t, w) (the matching-pursuit
// energy distribution: the cross terms between atoms are left out).
using System;
using System.Collections.Generic;

namespace MPD
{
	/// <summary>
	/// Settings of a matching-pursuit decomposition, stored in each wavelet file.
	/// </summary>
	public class MPParams
	{
		/// <summary>Adaptive stopping value of the decomposition.</summary>
		public double m_adaptiveValue;
		/// <summary>Free description.</summary>
		public string m_desc = "";
		/// <summary>Number of atoms in the dictionary searched.</summary>
		public int m_dictionarySize;
		/// <summary>Fraction of the trace energy at which the decomposition stops.</summary>
		public double m_energyThres;
		/// <summary>Highest frequency of the dictionary.</summary>
		public float m_hiBandLimit;
		/// <summary>Lowest frequency of the dictionary.</summary>
		public float m_loBandLimit;
		/// <summary>Atoms kept per trace.</summary>
		public int m_numAtoms;
		/// <summary>True when each atom's phase is stored.</summary>
		public bool m_storePhase;
		/// <summary>Kind of atoms.</summary>
		public Atom.AtomType m_type = Atom.AtomType.Gabor;
	}

	/// <summary>
	/// One time-frequency atom of a decomposition.
	/// </summary>
	public abstract class Atom
	{
		/// <summary>
		/// Kinds of atoms; the value is what a wavelet file stores.
		/// </summary>
		public enum AtomType
		{
			Gabor = 0
		}

		private double m_amplitude;

		/// <summary>Coefficient of the atom in the trace.</summary>
		public double Amplitude
		{
			get { return m_amplitude; }
			set { m_amplitude = value; }
		}

		/// <summary>
		/// Wigner distribution of the unit-energy atom at sample t and angular frequency w.
		/// </summary>
		public abstract double Wigner(double t, double w);

		/// <summary>
		/// Reads this atom from encoded[offset..] (layout at the top of the file).
		/// </summary>
		public abstract void Decode(sbyte[] encoded, int offset, int numSamples);
	}

	/// <summary>
	/// Gabor atom: a Gaussian window of scale m_scale centred on m_position, modulated at m_angularFrequency.
	/// </summary>
	public class GaborAtom : Atom
	{
		/// <summary>Bytes of one atom without its phase byte.</summary>
		internal const int kBaseBytes = 10;

		/// <summary>Centre of the window, in samples.</summary>
		private double m_position;
		/// <summary>Scale of the Gaussian window, in samples; 0 for an empty slot.</summary>
		private double m_scale;
		/// <summary>Modulating angular frequency, radians per sample.</summary>
		private double m_angularFrequency;

		public override double Wigner(double t, double w)
		{
			if (m_scale <= 0)
				return 0;
			double dt = (t - m_position) / m_scale;
			double dw = w - m_angularFrequency;
			return 2.0 * Math.Exp(-2.0 * Math.PI * dt * dt) * Math.Exp(-m_scale * m_scale * dw * dw / (2.0 * Math.PI));
		}

		public override void Decode(sbyte[] encoded, int offset, int numSamples)
		{
			byte[] amp = new byte[4];
			for (int i = 0; i < 4; i++)
				amp[i] = unchecked((byte)encoded[offset + 6 + i]);

			m_position = (double)U16(encoded, offset) * numSamples / 65536.0;
			m_scale = U16(encoded, offset + 2) / 64.0;
			m_angularFrequency = U16(encoded, offset + 4) * Math.PI / 65535.0;
			Amplitude = BitConverter.ToSingle(amp, 0);
		}

		private static int U16(sbyte[] b, int offset)
		{
			return unchecked((byte)b[offset]) | (unchecked((byte)b[offset + 1]) << 8);
		}
	}

	/// <summary>
	/// The atoms of one trace and the time-frequency energy they make.
	/// </summary>
	public abstract class AtomBook
	{
		private List<Atom> m_atoms = new List<Atom>();

		/// <summary>Atoms of the trace decoded last.</summary>
		public List<Atom> Atoms
		{
			get { return m_atoms; }
			set { m_atoms = value; }
		}

		/// <summary>
		/// Bytes of an encoded trace of numAtoms atoms.
		/// </summary>
		public static int EncodeLength(int numAtoms, bool storePhase)
		{
			return numAtoms * (GaborAtom.kBaseBytes + (storePhase ? 1 : 0));
		}

		/// <summary>
		/// Fills each atom of atoms from the encoded trace, atom i from bytes i*EncodeLength(1, storePhase) on.
		/// numSamples is the sample count of the original trace (positions are coded as a fraction of it).
		/// </summary>
		public static void Decode(sbyte[] encoded, bool storePhase, int numSamples, List<Atom> atoms)
		{
			int atomLen = EncodeLength(1, storePhase);
			for (int i = 0; i < atoms.Count; i++)
				atoms[i].Decode(encoded, i * atomLen, numSamples);
		}

		/// <summary>
		/// Energy of the book at sample t and angular frequency w: sum of amplitude^2 * Wigner.
		/// </summary>
		private double Energy(double t, double w)
		{
			double sum = 0;
			foreach (Atom atom in m_atoms)
				sum += atom.Amplitude * atom.Amplitude * atom.Wigner(t, w);
			return sum;
		}

		/// <summary>
		/// amp[k][f] = energy at sample startSample + k and angularFreqs[f], for numSamples samples.
		/// </summary>
		public void WignerTimeFreqGather(int startSample, int numSamples, float[] angularFreqs, ref float[][] amp)
		{
			for (int k = 0; k < numSamples; k++)
			{
				for (int f = 0; f < angularFreqs.Length; f++)
					amp[k][f] = (float)Energy(startSample + k, angularFreqs[f]);
			}
		}

		/// <summary>
		/// output[f] = energy at the fixed sample (fractional samples allowed) and angularFreqs[f].
		/// </summary>
		public void WignerTimeGather(float fixedSample, float[] angularFreqs, float[] output)
		{
			for (int f = 0; f < angularFreqs.Length; f++)
				output[f] = (float)Energy(fixedSample, angularFreqs[f]);
		}

		/// <summary>
		/// output[i] = energy at sampleIndices[i] and the fixed angular frequency.
		/// </summary>
		public void WignerFreqGather(float fixedAngularFreq, float[] sampleIndices, float[] output)
		{
			for (int i = 0; i < sampleIndices.Length; i++)
				output[i] = (float)Energy(sampleIndices[i], fixedAngularFreq);
		}
	}

	/// <summary>
	/// A book of Gabor atoms.
	/// </summary>
	public class GaborBook : AtomBook
	{
	}
}
