# Builds both programs and the stand-ins, runs all tests, and starts each program with its
# stand-ins from stubs/ in a folder under run/ (under Xvfb when there is no display).
KERNEL32 = $(CURDIR)/stubs/bin/kernel32.so
XVFB = $(if $(DISPLAY),,xvfb-run -a)

$(KERNEL32): stubs/kernel32.c
	mkdir -p stubs/bin
	gcc -shared -fPIC -o $@ $<

test: $(KERNEL32)
	xvfb-run -a dotnet test tests -e LD_PRELOAD=$(KERNEL32)

tec3700:
	dotnet build src/TEC3700
	mkdir -p run/tec3700 && touch run/tec3700/device.bin
	cd run/tec3700; USBCOMM_DEVICE=$$PWD/device.bin $(XVFB) mono ../../src/TEC3700/bin/Debug/net48/TEC3700.exe

esp301: $(KERNEL32)
	dotnet build stubs/Controller
	mkdir -p run/esp301
	cd run/esp301; socat pty,raw,echo=0,link=COM1 pty,raw,echo=0,link=controller & socat=$$!; sleep 1; \
	  LD_PRELOAD=$(KERNEL32) mono ../../stubs/Controller/bin/Debug/net48/Controller.exe controller image.bin & controller=$$!; \
	  $(XVFB) env LD_PRELOAD=$(KERNEL32) mono ../../src/ESP301/bin/Debug/net48/ESP301.exe; kill $$socat $$controller

.PHONY: test tec3700 esp301
