@rem Stand-in for the editor program on Windows: records the courseware folder and the mode (Edit or Use) in opened.log.
@echo %~1 %2>> "%~dp0opened.log"
