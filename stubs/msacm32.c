/*
 * A small replacement, for Linux, for the seven calls of Windows' Audio Compression Manager
 * (Msacm32.dll) that NAudio's Mp3FileReader makes to decode MP3 frames. The decoding itself is
 * handed to libmpg123. The build compiles it to libMsacm32.dll.so beside the program.
 */
#include <stdint.h>
#include <stdlib.h>
#include <mpg123.h>

#define MMSYSERR_NOERROR 0
#define MMSYSERR_ERROR 1
#define MMSYSERR_NOMEM 7
#define ACMERR_NOTPOSSIBLE 512
#define WAVE_FORMAT_PCM 1
#define WAVE_FORMAT_MPEGLAYER3 0x55
#define ACM_STREAMSIZEF_DESTINATION 1
#define ACM_STREAMCONVERTF_START 0x10
#define ACMSTREAMHEADER_STATUSF_DONE 0x00010000
#define ACMSTREAMHEADER_STATUSF_PREPARED 0x00020000

#pragma pack(push, 2)
typedef struct
{
    uint16_t wFormatTag;
    uint16_t nChannels;
    uint32_t nSamplesPerSec;
    uint32_t nAvgBytesPerSec;
    uint16_t nBlockAlign;
    uint16_t wBitsPerSample;
    uint16_t cbSize;
} WAVEFORMATEX;
#pragma pack(pop)

typedef struct
{
    uint32_t cbStruct;
    uint32_t fdwStatus;
    uintptr_t dwUser;
    unsigned char *pbSrc;
    uint32_t cbSrcLength;
    uint32_t cbSrcLengthUsed;
    uintptr_t dwSrcUser;
    unsigned char *pbDst;
    uint32_t cbDstLength;
    uint32_t cbDstLengthUsed;
    uintptr_t dwDstUser;
} ACMSTREAMHEADER;

/* A stream: an mpg123 feed that outputs the destination format. */
typedef struct
{
    mpg123_handle *decoder;
    WAVEFORMATEX source;
    WAVEFORMATEX destination;
} ACMSTREAM;

/* The suggested format is 16-bit PCM at the source's rate and channels. */
unsigned int acmFormatSuggest(void *driver, const WAVEFORMATEX *source, WAVEFORMATEX *destination,
                              uint32_t destinationSize, uint32_t flags)
{
    destination->wFormatTag = WAVE_FORMAT_PCM;
    destination->nChannels = source->nChannels;
    destination->nSamplesPerSec = source->nSamplesPerSec;
    destination->wBitsPerSample = 16;
    destination->nBlockAlign = source->nChannels * 2;
    destination->nAvgBytesPerSec = source->nSamplesPerSec * destination->nBlockAlign;
    destination->cbSize = 0;
    return MMSYSERR_NOERROR;
}

unsigned int acmStreamOpen(ACMSTREAM **handle, void *driver, const WAVEFORMATEX *source,
                           const WAVEFORMATEX *destination, void *filter, void *callback,
                           void *instance, uint32_t flags)
{
    if (source->wFormatTag != WAVE_FORMAT_MPEGLAYER3 || destination->wFormatTag != WAVE_FORMAT_PCM
        || destination->wBitsPerSample != 16)
    {
        return ACMERR_NOTPOSSIBLE;
    }
    mpg123_init();
    ACMSTREAM *stream = malloc(sizeof(ACMSTREAM));
    if (stream == NULL || (stream->decoder = mpg123_new(NULL, NULL)) == NULL)
    {
        free(stream);
        return MMSYSERR_NOMEM;
    }
    stream->source = *source;
    stream->destination = *destination;
    mpg123_param(stream->decoder, MPG123_ADD_FLAGS, MPG123_QUIET, 0);
    mpg123_format_none(stream->decoder);
    mpg123_format(stream->decoder, destination->nSamplesPerSec,
                  destination->nChannels == 1 ? MPG123_MONO : MPG123_STEREO, MPG123_ENC_SIGNED_16);
    if (mpg123_open_feed(stream->decoder) != MPG123_OK)
    {
        mpg123_delete(stream->decoder);
        free(stream);
        return MMSYSERR_ERROR;
    }
    *handle = stream;
    return MMSYSERR_NOERROR;
}

/* Room for the given bytes' length in the other format, with a second of either to spare. */
unsigned int acmStreamSize(ACMSTREAM *stream, uint32_t input, uint32_t *output, uint32_t flags)
{
    const WAVEFORMATEX *from = flags & ACM_STREAMSIZEF_DESTINATION ? &stream->destination : &stream->source;
    const WAVEFORMATEX *to = flags & ACM_STREAMSIZEF_DESTINATION ? &stream->source : &stream->destination;
    *output = (input / from->nAvgBytesPerSec + 1) * to->nAvgBytesPerSec;
    return MMSYSERR_NOERROR;
}

unsigned int acmStreamPrepareHeader(ACMSTREAM *stream, ACMSTREAMHEADER *header, uint32_t flags)
{
    header->fdwStatus |= ACMSTREAMHEADER_STATUSF_PREPARED;
    return MMSYSERR_NOERROR;
}

unsigned int acmStreamUnprepareHeader(ACMSTREAM *stream, ACMSTREAMHEADER *header, uint32_t flags)
{
    header->fdwStatus &= ~ACMSTREAMHEADER_STATUSF_PREPARED;
    return MMSYSERR_NOERROR;
}

/* Feeds all the source bytes and writes the PCM decoded so far, up to the destination's length;
   what does not fit stays in the decoder for the next call. */
unsigned int acmStreamConvert(ACMSTREAM *stream, ACMSTREAMHEADER *header, uint32_t flags)
{
    if (flags & ACM_STREAMCONVERTF_START)
    {
        mpg123_close(stream->decoder);
        mpg123_open_feed(stream->decoder);
    }
    if (mpg123_feed(stream->decoder, header->pbSrc, header->cbSrcLength) != MPG123_OK)
    {
        return MMSYSERR_ERROR;
    }
    size_t used = 0, done;
    int result;
    do
    {
        result = mpg123_read(stream->decoder, header->pbDst + used, header->cbDstLength - used, &done);
        used += done;
    } while ((result == MPG123_OK || result == MPG123_NEW_FORMAT) && used < header->cbDstLength);
    if (result != MPG123_OK && result != MPG123_NEW_FORMAT && result != MPG123_NEED_MORE)
    {
        return MMSYSERR_ERROR;
    }
    header->cbSrcLengthUsed = header->cbSrcLength;
    header->cbDstLengthUsed = used;
    header->fdwStatus |= ACMSTREAMHEADER_STATUSF_DONE;
    return MMSYSERR_NOERROR;
}

unsigned int acmStreamClose(ACMSTREAM *stream, uint32_t flags)
{
    mpg123_close(stream->decoder);
    mpg123_delete(stream->decoder);
    free(stream);
    return MMSYSERR_NOERROR;
}
