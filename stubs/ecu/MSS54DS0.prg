; Stand-in SGBD for the EdiabasLib stand-in: an MSS54 engine control unit, fault memory and
; adaptation jobs. Plain text, read by stubs/EdiabasLib/EdiabasNet.cs; the real job file is binary.
; Numbers are whole so that float.Parse reads them in any culture.
[fs_quick_lesen]
F_ANZ_NR=2
JOB_STATUS=OKAY

[fs_lesen_text]
F_ORT_NR=0x0012
F_ORT_TEXT=0x0012 Camshaft sensor inlet
-
F_ORT_NR=0x0031
F_ORT_TEXT=0x0031 Lambda probe bank 2
-
JOB_STATUS=OKAY

[fs_loeschen]
JOB_STATUS=OKAY

[STATUS_ADAPTIONSBLOCK_16]
STAT_KA_ADAP_TZ0_WERT=0
STAT_KA_ADAP_TZ1_WERT=-1
STAT_KA_ADAP_TZ2_WERT=0
STAT_KA_ADAP_TZ3_WERT=-2
STAT_KA_ADAP_TZ4_WERT=0
STAT_KA_ADAP_TZ5_WERT=-1
STAT_KA_ADAP_TZ6_WERT=0
STAT_KA_ADAP_TZ7_WERT=-1
JOB_STATUS=OKAY

[STATUS_ADAPTIONSBLOCK_06]
STAT_LAA_OFFSET1_WERT=1
STAT_LAA_OFFSET2_WERT=-1
STAT_LAA_F1_WERT=3
STAT_LAA_F2_WERT=2
STAT_EVAN1_ADAP_WERT=-2
STAT_AVAN1_ADAP_WERT=1
JOB_STATUS=OKAY

[ADAPT_LOESCHEN]
JOB_STATUS=OKAY
