using System;

using callerel;
using callerel.datatypes.geometry;
using callerel.datatypes.seismic;
using callerel.datatypes.seismic3D;
using MPD;

namespace callerel.datatypes.seismic3D {
/// <summary>
/// Requires Create or Open before any other member; m_wave is null until then.
/// </summary>
public class wavefile {

  #region Data Members
  private bool m_openWrite = false;
  private Wavelet3DFile m_wave;
  public Volume4DGeometry Vol4DGeom => m_wave.Vol4DGeom;
  public MPParams MpParams => m_wave.MPParams;

  #endregion

  #region Create/Open
  public void Create(string fileName, Volume4DGeometry vol4DGeom, SeismicHeader header, CALLERELSeismicHeaderEx callerelHeader, MPParams mpInfo) {
    m_wave = new Wavelet3DFile(fileName);
    m_wave.Create(fileName, vol4DGeom, header, callerelHeader, mpInfo);
  }

  public void Open(string fileName, bool readOnly) {
    m_wave = new Wavelet3DFile(fileName);
    m_wave.Open(readOnly, true);
  }

  #endregion

  #region Write

  public void WriteWavelet(int iline, int xline, sbyte[] wavelets) {
    // Output trace movement is opened on the first write only; later writes reuse it.
    if (!m_openWrite) {
      m_wave.OpenMoveTraces(SeisFile.MovetracesType.movetracesOutput);
      m_openWrite = true;
    }
    m_wave.StoreWavelets(iline, xline, wavelets);
  }
  #endregion

  #region read

  /// <summary>
  /// Length depends only on atom count and whether phase is stored.
  /// </summary>
  public int WaveLen() {
    return AtomBook.EncodeLength(m_wave.MPParams.m_numAtoms, m_wave.MPParams.m_storePhase);
  }
  public void Close() {
    m_wave.Close();
    m_openWrite = false;
  }
  /// <summary>
  /// Opens the move-traces input on every call, unlike WriteWavelet, which opens output only once.
  /// The buffer is sized to the encoded length from the decomposition settings, so wavelets must
  /// hold at least that many bytes or Array.Copy throws.
  /// </summary>
  public void ReadWavelet(int iline, int xline, sbyte[] wavelets) {
    m_wave.OpenMoveTraces(SeisFile.MovetracesType.movetracesInput);
    var waveTrace = new ByteSeisTrace();
    waveTrace.SetLength(AtomBook.EncodeLength(m_wave.MPParams.m_numAtoms, m_wave.MPParams.m_storePhase), 0);
    m_wave.RetrieveTrace(iline, xline, waveTrace);
    sbyte[] encoded = waveTrace.GetByteDataPtr();
    Array.Copy(encoded, wavelets, encoded.Length);
  }
  #endregion
}
}
