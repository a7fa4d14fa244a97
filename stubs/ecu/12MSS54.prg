; Stand-in SGBD for the EdiabasLib stand-in: an MSS54 engine control unit, identification jobs.
; Plain text, read by stubs/EdiabasLib/EdiabasNet.cs; the real job file is binary.
[aif_lesen]
AIF_FG_NR=WBSBL93400JR00001
JOB_STATUS=OKAY

[daten_referenz]
DATEN_REF_SG_KENNUNG=0
DATEN_REF_PROJEKT=32200
DATEN_REF_PROGRAMM_STAND=14
DATEN_REF_DATENSATZ=4301
JOB_STATUS=OKAY

[flash_lesen]
FLASH_LESEN_WERT=bytes:00 00 00 00 00 00 00 00 FF FF FF FF FF FF FF FF
JOB_STATUS=OKAY
