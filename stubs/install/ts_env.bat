rem Stand-in for an installed product's ts_env.bat, for trying Configure.
set TS_INST=stubs\install
set THEOREM_LICENSE_FILE=27000@localhost
set TS_3DPDF_PUBLISH_DIR=%TS_INST%\data\publish_3dpdf
set TS_LOG_LEVEL=Warning
set TS_MAX_THREADS=4
set TS_CUSTOM_DATA=
